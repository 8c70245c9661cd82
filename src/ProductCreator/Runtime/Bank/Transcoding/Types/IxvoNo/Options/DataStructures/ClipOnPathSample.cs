/*
 * Converts a clip-on path sample to a bank data object and back, writing its local position, local
 * normal and normalized position as three named parameters and reading them with the same
 * descriptors; neither direction looks up any id, so both always report success.
 */
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures
{
	internal static class ClipOnPathSample
	{
		#region Parameters
		
		/// <summary>
		/// The key strings name each stored value, and writing and reading share these descriptors,
		/// so changing a key changes where already stored data is looked for.
		/// </summary>
		private static readonly Data.ParameterDescriptor<Vector3> ParameterLocalPosition =
			new Data.ParameterDescriptor<Vector3>("local_position");

		private static readonly Data.ParameterDescriptor<Vector3> ParameterLocalNormal =
			new Data.ParameterDescriptor<Vector3>("local_normal");

		private static readonly Data.ParameterDescriptor<float> ParameterNormalizedPosition =
			new Data.ParameterDescriptor<float>("normalized_position");

		#endregion
		
		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, ClipOnTarget.PathSample sample, out Data.DataObject sampleAsDataObject)
		{
			var dataObject = Data.DataObject.Create().Write(ParameterLocalPosition, sample.localPosition);
			dataObject = dataObject.Write(ParameterLocalNormal, sample.localNormal);
			
			sampleAsDataObject = dataObject.Write(ParameterNormalizedPosition, sample.normalizedPosition);
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, Data.DataObject sampleAsDataObject, out ClipOnTarget.PathSample sample)
		{
			sample = new ClipOnTarget.PathSample();
			sample.localPosition = sampleAsDataObject.Read(ParameterLocalPosition);
			sample.localNormal = sampleAsDataObject.Read(ParameterLocalNormal);
			sample.normalizedPosition = sampleAsDataObject.Read(ParameterNormalizedPosition);
			
			return TranscodeResult.Success;
		}
	}
}
