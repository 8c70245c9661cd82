/*
 * Converts a part sizer axis dependency to a bank data object and back: the source axis with its
 * minimum and the dependent axis with its minimum and maximum, five parameters in all. Axis values
 * are enums stored as their integer values and cast back to AxesMask on reading, and no references
 * are looked up, so both directions always report success.
 */
using ProductCreator.Runtime.Shared.Options;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.PartSizer
{
	internal static class AxisDependency
	{
		#region Parameters

		/// <summary>
		/// Each descriptor pairs a stored key with a value type, and the same descriptor writes and
		/// reads a value, so the keys and types here define the stored layout.
		/// </summary>
		private static readonly Data.ParameterDescriptor<int> ParameterSourceAxis =
			new Data.ParameterDescriptor<int>("source_axis");

		private static readonly Data.ParameterDescriptor<float> ParameterSourceAxisMin =
			new Data.ParameterDescriptor<float>("source_axis_min");

		private static readonly Data.ParameterDescriptor<int> ParameterDependentAxis =
			new Data.ParameterDescriptor<int>("dependent_axis");

		private static readonly Data.ParameterDescriptor<float> ParameterDependentAxisMin =
			new Data.ParameterDescriptor<float>("dependent_axis_min");

		private static readonly Data.ParameterDescriptor<float> ParameterDependentAxisMax =
			new Data.ParameterDescriptor<float>("dependent_axis_max");

		#endregion

		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, Shared.Options.PartSizer.AxisDependency axisDependency, out Data.DataObject axisDependencyAsDataObject)
		{
			axisDependencyAsDataObject = Data.DataObject.Create();
			// The cast to int is what lets the enum pass through an int descriptor.
			var dataObjectWithParameters = axisDependencyAsDataObject.Write(ParameterSourceAxis, (int)axisDependency.sourceAxis);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterSourceAxisMin, axisDependency.sourceAxisMin);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterDependentAxis, (int)axisDependency.dependentAxis);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterDependentAxisMin, axisDependency.dependentAxisMin);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterDependentAxisMax, axisDependency.dependentAxisMax);
			
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, Data.DataObject axisDependencyAsDataObject, out Shared.Options.PartSizer.AxisDependency axisDependency)
		{
			axisDependency = new Shared.Options.PartSizer.AxisDependency();

			// The cast restores whatever integer was stored, so renumbering AxesMask members
			// changes how already stored dependencies decode.
			axisDependency.sourceAxis = (Shared.Enums.AxesMask)axisDependencyAsDataObject.Read(ParameterSourceAxis);
			axisDependency.sourceAxisMin = axisDependencyAsDataObject.Read(ParameterSourceAxisMin);
			axisDependency.dependentAxis = (Shared.Enums.AxesMask)axisDependencyAsDataObject.Read(ParameterDependentAxis);
			axisDependency.dependentAxisMin = axisDependencyAsDataObject.Read(ParameterDependentAxisMin);
			axisDependency.dependentAxisMax = axisDependencyAsDataObject.Read(ParameterDependentAxisMax);
			
			return TranscodeResult.Success;
		}
	}
}
