/*
 * Converts the SnappingBar option component to and from a bank Component. Besides the option id,
 * localization key and default flag, it stores the bar's checkpoint Transforms as an int array of
 * ids produced by ComponentsArray<Transform>. That array is written inline into the component
 * data, instead of going into the shared data-object storage used for nested structures.
 * BankToProduct reads the id array back, resolves it to Transforms, and only then adds the
 * SnappingBar to the resolved GameObject.
 */
using JetBrains.Annotations;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using TypeCode = ProductCreator.Runtime.Bank.Data.Component.TypeCode;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options {
	internal static class SnappingBar {
		private static readonly ParameterDescriptor<SerializableGuid>
			ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string>
			ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<bool>
			ParameterDefaultValue = new ParameterDescriptor<bool>("default_value");
		private static readonly ParameterDescriptor<int[]>
			ParameterBarCheckpointsTransformIds = new ParameterDescriptor<int[]>("bar_checkpoints_transform_ids");

		private const TypeCode MyTypeCode = TypeCode.SnappingBar;

		[ProductToBank]
		[UsedImplicitly]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				UnityEngine.Component nextComponent = task.remainingComponents.Dequeue();
				if (nextComponent is Shared.Options.SnappingBar productSnappingBar == false) {
					task.remainingComponents.Enqueue(nextComponent);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				int gameObjectId;
				{
					var tryResult = task.idGenerators.gameObjects
										.TryGetByUnityObject(productSnappingBar.gameObject, out gameObjectId);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}
				int[] barCheckpointTransformIds;
				{
					// The checkpoints are turned into an int id array that goes straight into a
					// component parameter. A failure drops the whole component back into the
					// queue, and nothing is written.
					var tryResult = ComponentsArray<Transform>.TryTranscodeToBank(ref task,
																						productSnappingBar
																							.barCheckpoints,
																						out
																							barCheckpointTransformIds);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}

				var component = Component.Create(gameObjectId, TypeCode.SnappingBar);
				var dataObject = component.data
										.Write(ParameterOptionId, productSnappingBar.optionId)
										.Write(ParameterLocalizationKey, productSnappingBar.localizationKey)
										.Write(ParameterDefaultValue, productSnappingBar.defaultValue)
										.Write(ParameterBarCheckpointsTransformIds, barCheckpointTransformIds);
				task.result.components.Add(component);
				aggregator.AddResult(TranscodeResult.Success);
			}
			
			return aggregator.GetAggregatedResult();
		}

		[BankToProduct]
		[UsedImplicitly]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				Component component = task.remainingComponents.Dequeue();
				if (component.componentTypeCode != TypeCode.SnappingBar) {
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				UnityEngine.GameObject gameObject;
				{
					var tryResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out gameObject);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(component);
						aggregator.AddResult(tryResult);
						continue;
					}
				}
				Transform[] barCheckpoints;
				{
					// The id array written under bar_checkpoints_transform_ids is decoded back to
					// Transforms before any component is added, so a failed decode leaves the
					// GameObject without a SnappingBar.
					var tryResult =
						ComponentsArray<Transform>.TryTranscodeFromBank(ref task,
																			  component.data
																					   .Read(ParameterBarCheckpointsTransformIds),
																			  out barCheckpoints);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(component);
						aggregator.AddResult(tryResult);
						continue;
					}
				}

				// Scalar fields are read only here, after both resolves succeeded.
				var snappingBar = gameObject.AddComponent<Shared.Options.SnappingBar>();
				snappingBar.optionId = component.data.Read(ParameterOptionId);
				snappingBar.localizationKey = component.data.Read(ParameterLocalizationKey);
				snappingBar.defaultValue = component.data.Read(ParameterDefaultValue);
				snappingBar.barCheckpoints = barCheckpoints;
				aggregator.AddResult(TranscodeResult.Success);
			}
			
			return aggregator.GetAggregatedResult();
		}
	}
}
