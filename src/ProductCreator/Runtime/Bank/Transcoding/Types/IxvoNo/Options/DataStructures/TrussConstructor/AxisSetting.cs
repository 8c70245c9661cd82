/*
 * Converts a truss constructor axis setting to a bank data object and back: axes as an integer,
 * the element collider as an id from the collider id generator, a resize flag and minimum and
 * maximum element counts. The collider is the only reference, so it is resolved first and nothing
 * is written or assigned unless that lookup succeeds.
 */
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.TrussConstructor
{
	internal static class AxisSetting
	{
		#region Parameters

		private static readonly Data.ParameterDescriptor<int> ParameterAxes =
			new Data.ParameterDescriptor<int>("axes");

		private static readonly Data.ParameterDescriptor<int> ParameterElementColliderId =
			new Data.ParameterDescriptor<int>("element_collider_id");

		private static readonly Data.ParameterDescriptor<bool> ParameterResize =
			new Data.ParameterDescriptor<bool>("resize");

		private static readonly Data.ParameterDescriptor<int> ParameterMinElements =
			new Data.ParameterDescriptor<int>("min_elements");

		private static readonly Data.ParameterDescriptor<int> ParameterMaxElements =
			new Data.ParameterDescriptor<int>("max_elements");
		
		#endregion

		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, Shared.Options.TrussConstructor.AxisSetting axisSetting, out Data.DataObject axisSettingAsDataObject)
		{
			axisSettingAsDataObject = Data.DataObject.Create();

			TranscodeResult transcodeToBankResult;
			
			// The element is a collider on the product side, so it goes through the collider id
			// generator rather than the game-object one.
			transcodeToBankResult = task.idGenerators.colliders.TryGetByUnityObject(axisSetting.element, out var elementId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeToBankResult;
			}

			var dataObjectWithParameters = axisSettingAsDataObject.Write(ParameterAxes, (int)axisSetting.axes);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterElementColliderId, elementId);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterResize, axisSetting.resize);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterMinElements, axisSetting.minElements);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterMaxElements, axisSetting.maxElements);
			
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, Data.DataObject axisSettingAsDataObject, out Shared.Options.TrussConstructor.AxisSetting axisSetting)
		{
			axisSetting = new Shared.Options.TrussConstructor.AxisSetting();
			
			TranscodeResult transcodeFromBankResult;
			
			transcodeFromBankResult = task.idGenerators.colliders.TryGetById(axisSettingAsDataObject.Read(ParameterElementColliderId), out var element);
			// Only a BoxCollider or null is accepted for the element, matching the type it is
			// assigned as below.
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success || element is not (BoxCollider or null))
			{
				return transcodeFromBankResult;
			}
			
			// Axes are cast back from the stored integer, so the AxesMask numbering fixes the
			// meaning of stored values.
			axisSetting.axes = (Shared.Enums.AxesMask)axisSettingAsDataObject.Read(ParameterAxes);
			// The as-cast gives null for a null element, which the check above lets through, so a
			// setting without an element comes back as null.
			axisSetting.element = element as BoxCollider;
			axisSetting.resize = axisSettingAsDataObject.Read(ParameterResize);
			axisSetting.minElements = axisSettingAsDataObject.Read(ParameterMinElements);
			axisSetting.maxElements = axisSettingAsDataObject.Read(ParameterMaxElements);
			
			return TranscodeResult.Success;
		}
	}
}
