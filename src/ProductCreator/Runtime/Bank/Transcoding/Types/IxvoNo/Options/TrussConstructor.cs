/*
 * Transcodes TrussConstructor option components between the product and the bank in one pass over
 * the task's queue: each entry present at the start is dequeued once, entries of another type or
 * with an unresolved reference go back to the queue, and one result per entry is aggregated. A
 * truss constructor needs three references resolved in order, its game object, its corner element
 * collider and its array of axis settings, which are converted through the AxisSetting data
 * structure and kept in the task's data object storage under an array id stored on the component.
 */
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	/// <summary>
	/// Only static members are declared, so instances carry no state.
	/// </summary>
	public class TrussConstructor
	{
		private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.TrussConstructor;
		
		#region Parameters

		private static readonly Data.ParameterDescriptor<Shared.SerializableGuid> ParameterOptionId =
			new Data.ParameterDescriptor<Shared.SerializableGuid>("option_id");

		private static readonly Data.ParameterDescriptor<string> ParameterLocalizationKey =
			new Data.ParameterDescriptor<string>("localization_key");

		private static readonly Data.ParameterDescriptor<Vector3> ParameterDefaultValue =
			new Data.ParameterDescriptor<Vector3>("default_value");

		private static readonly Data.ParameterDescriptor<int> ParameterCornerElementColliderId =
			new Data.ParameterDescriptor<int>("corner_element_collider_id");

		/// <summary>
		/// The component stores only the id returned by the data object storage, not the axis
		/// settings themselves.
		/// </summary>
		private static readonly Data.ParameterDescriptor<int> ParameterAxesSettingsArrayId =
			new Data.ParameterDescriptor<int>("axes_settings_array_id");
		
		#endregion

		#region Transcode From Product To Bank
		
		[ProductToBank]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
		{
			var resultAggregator = new TranscodeResultAggregator();

			for (int componentIndex = 0, remainingComponentsCount = task.remainingComponents.Count; componentIndex < remainingComponentsCount; componentIndex++)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				if (unityComponent is not Shared.Options.TrussConstructor trussConstructor)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(trussConstructor.gameObject, out var gameObjectId);
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(transcodeToBankResult);
					continue;
				}

				// The corner element goes through the collider id generator; if that fails, the
				// component is re-queued with the lookup result, as for a missing game object.
				transcodeToBankResult = task.idGenerators.colliders.TryGetByUnityObject(trussConstructor.cornerElement, out var cornerElementColliderId);
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(transcodeToBankResult);
					continue;
				}
				
				// Each axis setting is converted by AxisSetting.TryTranscodeToBank through the
				// array helper; a failed result re-queues the whole truss constructor.
				transcodeToBankResult = DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.TrussConstructor.AxisSetting>(
					ref task,
					trussConstructor.axesSettings,
					DataStructures.TrussConstructor.AxisSetting.TryTranscodeToBank,
					out var axesSettingsArray);
				
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(transcodeToBankResult);
					continue;
				}

				// Saving comes after every lookup above succeeded, so a re-queued truss
				// constructor doesn't save an array from this method on a failed pass.
				var axesSettingsArrayId = task.result.dataObjectsStorage.SaveArray(axesSettingsArray);
				
				var dataObject = Data.Component.Create(gameObjectId, MyTypeCode);

				var dataObjectWithParameters = dataObject.data.Write(ParameterOptionId, trussConstructor.optionId);
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterLocalizationKey, trussConstructor.localizationKey);
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterDefaultValue, trussConstructor.defaultValue);
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterCornerElementColliderId, cornerElementColliderId);
				// The array id written here is what BankToProduct later passes to LoadArray to get
				// the settings back.
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterAxesSettingsArrayId, axesSettingsArrayId);
				
				task.result.components.Add(dataObject);
				resultAggregator.AddResult(TranscodeResult.Success);
			}
			
			return resultAggregator.GetAggregatedResult();
		}
		
		#endregion
		
		#region Transcode From Bank To Product

		[BankToProduct]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task)
		{
			var resultAggregator = new TranscodeResultAggregator();

			for (int componentIndex = 0, remainingComponentsCount = task.remainingComponents.Count; componentIndex < remainingComponentsCount; componentIndex++)
			{
				var componentData = task.remainingComponents.Dequeue();

				if (componentData.componentTypeCode != MyTypeCode)
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var gameObjectTransformResult = task.idGenerators.gameObjects.TryGetById(componentData.gameObjectId, out var gameObject);
				if (gameObjectTransformResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(gameObjectTransformResult);
					continue;
				}

				var collectCornerElementResult = task.idGenerators.colliders.TryGetById(componentData.data.Read(ParameterCornerElementColliderId), out var cornerElementCollider);
				// Only a BoxCollider or null is accepted for the corner element, the type it is
				// assigned as below; any other outcome sends the entry back to the queue.
				if (collectCornerElementResult.type != TranscodeResult.ResultType.Success || cornerElementCollider is not (BoxCollider or null))
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(collectCornerElementResult);
					continue;
				}

				// The stored array id is resolved through the task's data object storage, and each
				// loaded entry is rebuilt by AxisSetting.TryTranscodeFromBank.
				var axesSettingsArrayId = componentData.data.Read(ParameterAxesSettingsArrayId);
				var loadAxesSettingsArrayResult = DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.TrussConstructor.AxisSetting>(
					ref task,
					task.dataObjectsStorage.LoadArray(axesSettingsArrayId),
					DataStructures.TrussConstructor.AxisSetting.TryTranscodeFromBank,
					out var axesSettingsArray);
				
				if (loadAxesSettingsArrayResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(loadAxesSettingsArrayResult);
					continue;
				}

				// The component is added only after all three references resolved, so an entry
				// re-queued at an earlier step hasn't added a TrussConstructor to its game object.
				var trussConstructor = gameObject.AddComponent<Shared.Options.TrussConstructor>();
				trussConstructor.optionId = componentData.data.Read(ParameterOptionId);
				trussConstructor.localizationKey = componentData.data.Read(ParameterLocalizationKey);
				trussConstructor.defaultValue = componentData.data.Read(ParameterDefaultValue);
				// The as-cast yields null for a null corner element, which the check above allows.
				trussConstructor.cornerElement = cornerElementCollider as BoxCollider;
				trussConstructor.axesSettings = axesSettingsArray;
				
				resultAggregator.AddResult(TranscodeResult.Success);
			}
			
			return resultAggregator.GetAggregatedResult();
		}
		
		#endregion
	}
}
