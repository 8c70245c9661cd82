/*
 * Converts between the scene-side PartSizer option component and its bank representation, in both
 * directions. ProductToBank scans the task's queue of Unity components and resolves ids for the
 * sizer's GameObject and its transformToScale target. It then transcodes the axis settings, axis
 * dependencies and exclusions into data-object arrays saved in shared storage, and writes a bank
 * Component holding the scalar fields plus the three storage array ids. BankToProduct reverses
 * this: it resolves both GameObjects, loads and decodes the arrays, and only then adds and fills a
 * PartSizer on the target GameObject. Both methods use the descriptors below, so each key written
 * on one side is the one read on the other.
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
	/// <summary>
	/// All members are static; the work is done by the two attribute-tagged methods, which share no
	/// state beyond the descriptors and the task passed in.
	/// </summary>
	public class PartSizer {
		/// <summary>
		/// Keys for the bank component's data. ProductToBank writes with these same descriptors and
		/// BankToProduct reads with them, so the two directions stay in step as long as both use
		/// them.
		/// </summary>
		private static readonly ParameterDescriptor<SerializableGuid>
									   ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string>
									   ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<int>
									   ParameterTransformToScaleGameObjectId =
										   new ParameterDescriptor<int>("transform_to_scale_game_object_id");
		private static readonly ParameterDescriptor<Vector3>
									   ParameterDefaultValue = new ParameterDescriptor<Vector3>("default_value");
		
		/// <summary>
		/// These hold ids returned by dataObjectsStorage.SaveArray, not the arrays themselves;
		/// BankToProduct passes them to LoadArray to get the data objects back.
		/// </summary>
		private static readonly ParameterDescriptor<int>
									   ParameterAxesSettingsArrayId =
										   new ParameterDescriptor<int>("axes_settings_array_id");
		private static readonly ParameterDescriptor<int>
									   ParameterAxesDependenciesArrayId =
										   new ParameterDescriptor<int>("axes_dependencies_array_id");
		private static readonly ParameterDescriptor<int>
									   ParameterExclusionsArrayId = new ParameterDescriptor<int>("exclusions_array_id");

		private const TypeCode MyTypeCode = TypeCode.PartSizer;

		[ProductToBank]
		[UsedImplicitly]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				UnityEngine.Component nextComponent = task.remainingComponents.Dequeue();
				// Components of other types go back to the queue untouched and are recorded as
				// NoneOfMyBusiness rather than as a failure.
				if (nextComponent is Shared.Options.PartSizer productPartSizer == false) {
					task.remainingComponents.Enqueue(nextComponent);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				int gameObjectId;
				{
					var tryResult = task.idGenerators.gameObjects
										.TryGetByUnityObject(productPartSizer.gameObject, out gameObjectId);
					// If the sizer's own GameObject has no id, the component is put back and the
					// lookup's result is recorded; nothing is written for it.
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}
				int transformToScaleGameObjectId;
				{
					// A missing transformToScale is passed to the generator as null rather than
					// dereferenced; Unity's overloaded == also treats a destroyed Transform as
					// null here. BankToProduct turns a null GameObject back into a null
					// transformToScale.
					var tryResult = task.idGenerators.gameObjects
										.TryGetByUnityObject(productPartSizer.transformToScale == null ?
																	 null :
																	 productPartSizer.transformToScale
																					 .gameObject,
															 out transformToScaleGameObjectId);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}
				
				{
					// Each array is transcoded element by element with its matching DataStructures
					// converter. The first failure among the three puts the component back and
					// stops, so the later arrays are not attempted.
					var axesSettingsTryResult =
						DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.PartSizer.AxisSetting>(
							ref task,
							productPartSizer.axesSettings,
							DataStructures.PartSizer.AxisSetting.TryTranscodeToBank,
							out DataObject[] axesSettingsDataObjects);
					if (axesSettingsTryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(axesSettingsTryResult);
						continue;
					}
					var axesDependenciesTryResult =
						DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.PartSizer.AxisDependency>(
							ref task,
							productPartSizer.axesDependencies,
							DataStructures.PartSizer.AxisDependency.TryTranscodeToBank,
							out DataObject[] axesDependenciesDataObjects);
					if (axesDependenciesTryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(axesDependenciesTryResult);
						continue;
					}
					var exclusionsTryResult =
						DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.PartSizer.Exclusion>(
							ref task,
							productPartSizer.exclusions,
							DataStructures.PartSizer.Exclusion.TryTranscodeToBank,
							out DataObject[] exclusionsDataObjects);
					if (exclusionsTryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(exclusionsTryResult);
						continue;
					}
					
					// Saving happens only after all three transcodes succeeded, so a failing
					// component leaves none of its arrays in storage. Each SaveArray call returns
					// the id that is written into the component data below.
					int axesSettingsArrayId = task.result.dataObjectsStorage.SaveArray(axesSettingsDataObjects);
					int axesDependenciesArrayId = task.result.dataObjectsStorage.SaveArray(axesDependenciesDataObjects);
					int exclusionsArrayId = task.result.dataObjectsStorage.SaveArray(exclusionsDataObjects);

					// The component is keyed by the owning GameObject's id, not the
					// transform-to-scale id, and it joins the result only after all seven values
					// are written.
					var component = Component.Create(gameObjectId, TypeCode.PartSizer);
					var dataObject = component.data
											.Write(ParameterOptionId, productPartSizer.optionId)
											.Write(ParameterLocalizationKey, productPartSizer.localizationKey)
											.Write(ParameterTransformToScaleGameObjectId, transformToScaleGameObjectId)
											.Write(ParameterDefaultValue, productPartSizer.defaultValue)
											.Write(ParameterAxesSettingsArrayId, axesSettingsArrayId)
											.Write(ParameterAxesDependenciesArrayId, axesDependenciesArrayId)
											.Write(ParameterExclusionsArrayId, exclusionsArrayId);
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
				// Selection here is by the stored type code, unlike ProductToBank, which tests the
				// runtime component type.
				if (component.componentTypeCode != TypeCode.PartSizer) {
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				{
					var tryResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var gameObject);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(component);
						aggregator.AddResult(tryResult);
						continue;
					}

					// This is the id ProductToBank got from the generator for transformToScale,
					// including the null case; a failed resolve puts the component back.
					int transformToScaleGameObjectId = component.data.Read(ParameterTransformToScaleGameObjectId);
					UnityEngine.GameObject transformToScaleGameObject;
					{
						var tryTransformToScaleResult = task.idGenerators.gameObjects
															.TryGetById(transformToScaleGameObjectId,
																		out transformToScaleGameObject);
						if (tryTransformToScaleResult.type != TranscodeResult.ResultType.Success) {
							task.remainingComponents.Enqueue(component);
							aggregator.AddResult(tryTransformToScaleResult);
							continue;
						}
					}

					int axesSettingsArrayId = component.data.Read(ParameterAxesSettingsArrayId);
					Shared.Options.PartSizer.AxisSetting[] axesSettings;
					{
						// LoadArray runs inside the argument list with the id read just above;
						// decoding uses the FromBank counterpart of the converter used when
						// writing.
						var axesSettingsTryResult =
							DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.PartSizer.AxisSetting>(
								ref task,
								task.dataObjectsStorage.LoadArray(axesSettingsArrayId),
								DataStructures.PartSizer.AxisSetting.TryTranscodeFromBank,
								out axesSettings);
						if (axesSettingsTryResult.type != TranscodeResult.ResultType.Success) {
							task.remainingComponents.Enqueue(component);
							aggregator.AddResult(axesSettingsTryResult);
							continue;
						}
					}

					int axesDependenciesArrayId = component.data.Read(ParameterAxesDependenciesArrayId);
					Shared.Options.PartSizer.AxisDependency[] axesDependencies;
					{
						var axesDependenciesTryResult =
							DataObjectArrayHelper
								.TryTranscodeArrayFromBank<Shared.Options.PartSizer.AxisDependency>(
									 ref task,
									 task.dataObjectsStorage.LoadArray(axesDependenciesArrayId),
									 DataStructures.PartSizer.AxisDependency.TryTranscodeFromBank,
									 out axesDependencies);
						if (axesDependenciesTryResult.type != TranscodeResult.ResultType.Success) {
							task.remainingComponents.Enqueue(component);
							aggregator.AddResult(axesDependenciesTryResult);
							continue;
						}
					}

					int exclusionsArrayId = component.data.Read(ParameterExclusionsArrayId);
					Shared.Options.PartSizer.Exclusion[] exclusions;
					{
						var exclusionsTryResult =
							DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.PartSizer.Exclusion>(
								ref task,
								task.dataObjectsStorage.LoadArray(exclusionsArrayId),
								DataStructures.PartSizer.Exclusion.TryTranscodeFromBank,
								out exclusions);
						if (exclusionsTryResult.type != TranscodeResult.ResultType.Success) {
							task.remainingComponents.Enqueue(component);
							aggregator.AddResult(exclusionsTryResult);
							continue;
						}
					}

					// Reached only when both GameObjects and all three arrays resolved; the scalar
					// fields are read straight from the component data at this point.
					var partSizer = gameObject.AddComponent<Shared.Options.PartSizer>();
					partSizer.optionId = component.data.Read(ParameterOptionId);
					partSizer.localizationKey = component.data.Read(ParameterLocalizationKey);
					// A null resolved GameObject yields a null transformToScale, mirroring the
					// null check on the way in.
					partSizer.transformToScale = transformToScaleGameObject == null ?
							null :
							transformToScaleGameObject.transform;
					partSizer.defaultValue = component.data.Read(ParameterDefaultValue);
					partSizer.axesSettings = axesSettings;
					partSizer.axesDependencies = axesDependencies;
					partSizer.exclusions = exclusions;
					aggregator.AddResult(TranscodeResult.Success);
					continue;
				}
			}
			
			return aggregator.GetAggregatedResult();
		}
	}
}
