/*
 * Converts the SnappingSwitcher option component to and from a bank Component. Its snapping points
 * are nested structures, so ProductToBank transcodes them with the SnappingPoint converter into
 * data objects and saves them as one array in the task's storage. Only the returned array id is
 * written, beside the option id, localization key and default flag. BankToProduct reads that id,
 * loads and decodes the array, and then adds a filled SnappingSwitcher to the resolved GameObject.
 */
using JetBrains.Annotations;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using TypeCode = ProductCreator.Runtime.Bank.Data.Component.TypeCode;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options {
	internal static class SnappingSwitcher {
		private static readonly ParameterDescriptor<SerializableGuid>
			ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string>
			ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<bool>
			ParameterDefaultValue = new ParameterDescriptor<bool>("default_value");
		
		private static readonly ParameterDescriptor<int>
			ParameterSnappingPointsArrayId = new ParameterDescriptor<int>("snapping_points_array_id");

		private const TypeCode MyTypeCode = TypeCode.SnappingSwitcher;

		[ProductToBank]
		[UsedImplicitly]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				UnityEngine.Component nextComponent = task.remainingComponents.Dequeue();
				if (nextComponent is Shared.Options.SnappingSwitcher productSnappingSwitcher == false) {
					task.remainingComponents.Enqueue(nextComponent);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				int gameObjectId;
				{
					var tryResult = task.idGenerators.gameObjects
										.TryGetByUnityObject(productSnappingSwitcher.gameObject, out gameObjectId);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}
				{
					// The snapping points are converted element by element; on failure the
					// component returns to the queue before anything is saved.
					var tryResult =
						DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.SnappingSwitcher.SnappingPoint>(ref task,
																			 productSnappingSwitcher.snappingPoints,
																			 SnappingPoint
																				.TryTranscodeToBank,
																			 out DataObject[]
																				 snappingPointsDataObjects);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
					
					// The array is saved only after a successful transcode; the returned id is
					// what BankToProduct later passes to LoadArray.
					int snappingPointsArrayId = task.result.dataObjectsStorage.SaveArray(snappingPointsDataObjects);

					var component = Component.Create(gameObjectId, TypeCode.SnappingSwitcher);
					var dataObject = component.data
											.Write(ParameterOptionId, productSnappingSwitcher.optionId)
											.Write(ParameterLocalizationKey, productSnappingSwitcher.localizationKey)
											.Write(ParameterDefaultValue, productSnappingSwitcher.defaultValue)
											.Write(ParameterSnappingPointsArrayId, snappingPointsArrayId);
					task.result.components.Add(component);
					aggregator.AddResult(TranscodeResult.Success);
				}
			}
			
			return aggregator.GetAggregatedResult();
		}

		[BankToProduct]
		[UsedImplicitly]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				Component component = task.remainingComponents.Dequeue();
				if (component.componentTypeCode != TypeCode.SnappingSwitcher) {
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				{
					int snappingPointsArrayId = component.data.Read(ParameterSnappingPointsArrayId);
					var tryResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var gameObject);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(component);
						aggregator.AddResult(tryResult);
						continue;
					}
					{
						// Loads the array saved under the id read above and decodes each data
						// object back into a SnappingPoint; a failure sends the component back to
						// the queue.
						var snappingPointsTryResult =
							DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.SnappingSwitcher.SnappingPoint>(
								ref task,
								task.dataObjectsStorage.LoadArray(snappingPointsArrayId),
								SnappingPoint.TryTranscodeFromBank,
								out Shared.Options.SnappingSwitcher.SnappingPoint[] snappingPoints);
						if (snappingPointsTryResult.type != TranscodeResult.ResultType.Success) {
							task.remainingComponents.Enqueue(component);
							aggregator.AddResult(snappingPointsTryResult);
							continue;
						}

						// Reached only when both the GameObject and the snapping points resolved.
						var snappingSwitcher = gameObject.AddComponent<Shared.Options.SnappingSwitcher>();
						snappingSwitcher.optionId = component.data.Read(ParameterOptionId);
						snappingSwitcher.localizationKey = component.data.Read(ParameterLocalizationKey);
						snappingSwitcher.defaultValue = component.data.Read(ParameterDefaultValue);
						snappingSwitcher.snappingPoints = snappingPoints;
					}
					
					// One Success is recorded for the component, after the switcher has been
					// filled.
					aggregator.AddResult(TranscodeResult.Success);
				}
			}
			
			return aggregator.GetAggregatedResult();
		}
	}
}
