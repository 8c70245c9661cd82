/*
 * Converts PanelConstructor option components between their scene form and their bank form, in
 * both directions. A panel constructor refers to data of three kinds, and each kind takes a
 * different path into the bank. Four colliders are stored as IDs from the collider ID generator.
 * The transforms to scale are stored as an inline int array of IDs. Axis settings and mesh baker
 * setups each become a data object array in shared storage, and only that array's ID is kept in
 * the component. Every reference is resolved before the bank component or the scene component is
 * created. If any step fails, the component goes back into the task queue, and nothing of it is
 * added to the result or the GameObject.
 */
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options;
using ProductCreator.Runtime.Shared;
using UnityEngine;
using ProductPanelConstructor = ProductCreator.Runtime.Shared.Options.PanelConstructor;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
    public class PanelConstructor
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.PanelConstructor;
        
        /// <summary>
        /// The same descriptor objects are used for writing and reading, so a change here applies
        /// to both directions at once.
        /// </summary>
        private static readonly Data.ParameterDescriptor<SerializableGuid> ParameterOptionId = new("option_id");
        private static readonly Data.ParameterDescriptor<bool> ParameterIsCurved = new("is_curved");
        private static readonly Data.ParameterDescriptor<int> ParameterJunctionElementColliderId = new("junction_element_collider_id");
        private static readonly Data.ParameterDescriptor<int> ParameterFullHeightElementColliderId = new("full_height_element_collider_id");
        private static readonly Data.ParameterDescriptor<int> ParameterHalfHeightElementColliderId = new("half_height_element_collider_id");
        private static readonly Data.ParameterDescriptor<int> ParameterProductColliderToAdjustWithSizeId = new("product_collider_to_adjust_with_size_id");
        private static readonly Data.ParameterDescriptor<float> ParameterVerticalPivotOffset = new("vertical_pivot_offset");
        private static readonly Data.ParameterDescriptor<float> ParameterNonCurvedColliderZSize = new("non_curved_collider_z_size");
        private static readonly Data.ParameterDescriptor<float> ParameterCurvedRadius = new("curved_radius");
        /// <summary>
        /// This is the only array that lives inside the component data itself. It holds one ID per
        /// transform.
        /// </summary>
        private static readonly Data.ParameterDescriptor<int[]> ParameterTransformsToScaleWithSize = new("transforms_to_scale_with_size");
        /// <summary>
        /// This and the axes settings parameter each hold an ID into the shared data object
        /// storage, not the data.
        /// </summary>
        private static readonly Data.ParameterDescriptor<int> ParameterMeshBakersArrayId = new("mesh_bakers_array_id");
        private static readonly Data.ParameterDescriptor<bool> ParameterGenerateSnappingJoints = new("generate_snapping_joints");
        private static readonly Data.ParameterDescriptor<int> ParameterAxesSettingsArrayId = new("axes_settings_array_id");

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();

            // The count is taken before the loop, so each component present at the start is
            // dequeued once. Put-back ones go to the end of the queue and are skipped for the rest
            // of this call.
            for (int i = 0, count = task.remainingComponents.Count; i < count; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (!(component is ProductPanelConstructor productPanelConstructor)) 
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The panel constructor's own GameObject ID becomes the owner of the bank
                // component.
                var transcodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(productPanelConstructor.gameObject, out var panelConstructorGameObjectId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // Collider references are resolved through the collider ID generator, which is
                // separate from the GameObject one. Each of the four lookups that fails sends the
                // component back to the queue with that lookup's result.
                transcodeResult = task.idGenerators.colliders.TryGetByUnityObject(productPanelConstructor.junctionElement, out var junctionElementColliderId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }

                transcodeResult = task.idGenerators.colliders.TryGetByUnityObject(productPanelConstructor.fullHeightElement, out var fullHeightElementColliderId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                transcodeResult = task.idGenerators.colliders.TryGetByUnityObject(productPanelConstructor.halfHeightElement, out var halfHeightElementColliderId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                transcodeResult = task.idGenerators.colliders.TryGetByUnityObject(productPanelConstructor.productColliderToAdjustWithSize, out var productColliderToAdjustWithSizeId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }

                // The transforms to scale become an int[] of IDs, which is later written straight
                // into the component data.
                transcodeResult = DataStructures.ComponentsArray<Transform>.TryTranscodeToBank(
                    ref task, 
                    productPanelConstructor.transformsToScaleWithSize, 
                    out var transformsToScaleWithSizeIds);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // Axis settings are converted entry by entry, but they are not saved yet.
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayToBank(
                    ref task, 
                    productPanelConstructor.axesSettings, 
                    DataStructures.PanelConstructor.AxisSetting.TryTranscodeToBank, 
                    out var axesSettingsDataObjects);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // Mesh bakers are converted the same way as the axis settings. A failure here also
                // discards the already-converted axis settings, because nothing has been saved so
                // far.
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayToBank(
                    ref task, 
                    productPanelConstructor.meshBakers, 
                    DataStructures.PanelConstructor.MeshBakerSetup.TryTranscodeToBank, 
                    out var meshBakersDataObjects);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }

                // Both arrays are saved only after all of the conversions have succeeded, so a
                // failed component leaves no arrays in storage.
                var axesSettingsDataObjectsArrayId = task.result.dataObjectsStorage.SaveArray(axesSettingsDataObjects);
                var meshBakersDataObjectsArrayId = task.result.dataObjectsStorage.SaveArray(meshBakersDataObjects);
                
                // Both array IDs exist by now, so the component can be written complete.
                var bankPanelConstructorComponent = Data.Component.Create(panelConstructorGameObjectId, Data.Component.TypeCode.PanelConstructor);
                var panelConstructorData = bankPanelConstructorComponent.data;
                panelConstructorData = panelConstructorData.Write(ParameterOptionId, productPanelConstructor.optionId);
                panelConstructorData = panelConstructorData.Write(ParameterIsCurved, productPanelConstructor.isCurved);
                panelConstructorData = panelConstructorData.Write(ParameterJunctionElementColliderId, junctionElementColliderId);
                panelConstructorData = panelConstructorData.Write(ParameterFullHeightElementColliderId, fullHeightElementColliderId);
                panelConstructorData = panelConstructorData.Write(ParameterHalfHeightElementColliderId, halfHeightElementColliderId);
                panelConstructorData = panelConstructorData.Write(ParameterProductColliderToAdjustWithSizeId, productColliderToAdjustWithSizeId);
                panelConstructorData = panelConstructorData.Write(ParameterVerticalPivotOffset, productPanelConstructor.verticalPivotOffset);
                panelConstructorData = panelConstructorData.Write(ParameterNonCurvedColliderZSize, productPanelConstructor.nonCurvedColliderZSize);
                panelConstructorData = panelConstructorData.Write(ParameterCurvedRadius, productPanelConstructor.curvedRadius);
                // Transform IDs are written inline, while the axis settings and mesh bakers are
                // written as storage IDs.
                panelConstructorData = panelConstructorData.Write(ParameterTransformsToScaleWithSize, transformsToScaleWithSizeIds);
                panelConstructorData = panelConstructorData.Write(ParameterAxesSettingsArrayId, axesSettingsDataObjectsArrayId);
                panelConstructorData = panelConstructorData.Write(ParameterGenerateSnappingJoints, productPanelConstructor.generateSnappingJoints);
                // The component is added to the result only after this last Write.
                panelConstructorData = panelConstructorData.Write(ParameterMeshBakersArrayId, meshBakersDataObjectsArrayId);
                
                task.result.components.Add(bankPanelConstructorComponent);
                resultAggregator.AddResult(TranscodeResult.Success);
            }

            return resultAggregator.GetAggregatedResult();
        }
        
        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();

            for (int i = 0, count = task.remainingComponents.Count; i < count; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (component.componentTypeCode != Data.Component.TypeCode.PanelConstructor)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }
                
                // Bank components are matched by type code, and then their owner GameObject is
                // resolved.
                var transcodeResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var panelConstructorGameObject);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }

                // A successful lookup still fails this check if the collider isn't a BoxCollider.
                // A null collider passes. For example, a SphereCollider found under this ID sends
                // the component back to the queue.
                transcodeResult = task.idGenerators.colliders.TryGetById(component.data.Read(ParameterJunctionElementColliderId), out var junctionElementCollider);
                if (transcodeResult.type != TranscodeResult.ResultType.Success || !(junctionElementCollider is BoxCollider or null))
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // This check works the same way for the full-height element.
                transcodeResult = task.idGenerators.colliders.TryGetById(component.data.Read(ParameterFullHeightElementColliderId), out var fullHeightElementCollider);
                if (transcodeResult.type != TranscodeResult.ResultType.Success || !(fullHeightElementCollider is BoxCollider or null))
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // This check works the same way for the half-height element.
                transcodeResult = task.idGenerators.colliders.TryGetById(component.data.Read(ParameterHalfHeightElementColliderId), out var halfHeightElementCollider);
                if (transcodeResult.type != TranscodeResult.ResultType.Success || !(halfHeightElementCollider is BoxCollider or null))
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // This check works the same way for the collider that is adjusted with size.
                transcodeResult = task.idGenerators.colliders.TryGetById(component.data.Read(ParameterProductColliderToAdjustWithSizeId), out var productColliderToAdjustWithSizeCollider);
                if (transcodeResult.type != TranscodeResult.ResultType.Success || !(productColliderToAdjustWithSizeCollider is BoxCollider or null))
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The inline int array of IDs is turned back into Transform references.
                transcodeResult = DataStructures.ComponentsArray<Transform>.TryTranscodeFromBank(
                    ref task, 
                    component.data.Read(ParameterTransformsToScaleWithSize), 
                    out var transformsToScaleWithSize);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }

                // The mesh baker array is loaded from storage by its ID and converted into
                // MeshBakerSetup entries.
                var meshBakersDataObjectArrayId = component.data.Read(ParameterMeshBakersArrayId);
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayFromBank(
                    ref task, 
                    task.dataObjectsStorage.LoadArray(meshBakersDataObjectArrayId), 
                    DataStructures.PanelConstructor.MeshBakerSetup.TryTranscodeFromBank, 
                    out ProductPanelConstructor.MeshBakerSetup[] meshBakerSetups);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The axis settings are loaded and converted the same way. They are restored after
                // the mesh bakers, which is the reverse of the order used by ProductToBank.
                var axesSettingsDataObjectArrayId = component.data.Read(ParameterAxesSettingsArrayId);
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayFromBank(
                    ref task, 
                    task.dataObjectsStorage.LoadArray(axesSettingsDataObjectArrayId), 
                    DataStructures.PanelConstructor.AxisSetting.TryTranscodeFromBank, 
                    out ProductPanelConstructor.AxisSetting[] axesSettings);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The component is added only after every lookup and conversion has passed, so a
                // failure leaves the GameObject unchanged.
                var productPanelConstructor = panelConstructorGameObject.AddComponent<ProductPanelConstructor>();

                productPanelConstructor.optionId = component.data.Read(ParameterOptionId);
                productPanelConstructor.isCurved = component.data.Read(ParameterIsCurved);
                // The checks above allow only a BoxCollider or null, so each cast gives either the
                // collider or null.
                productPanelConstructor.junctionElement = junctionElementCollider as BoxCollider;
                productPanelConstructor.fullHeightElement = fullHeightElementCollider as BoxCollider;
                productPanelConstructor.halfHeightElement = halfHeightElementCollider as BoxCollider;
                productPanelConstructor.productColliderToAdjustWithSize = productColliderToAdjustWithSizeCollider as BoxCollider;
                productPanelConstructor.verticalPivotOffset = component.data.Read(ParameterVerticalPivotOffset);
                productPanelConstructor.nonCurvedColliderZSize = component.data.Read(ParameterNonCurvedColliderZSize); 
                productPanelConstructor.curvedRadius = component.data.Read(ParameterCurvedRadius);
                // The arrays are assigned as they were returned by their conversions.
                productPanelConstructor.transformsToScaleWithSize = transformsToScaleWithSize;
                productPanelConstructor.axesSettings = axesSettings;
                productPanelConstructor.generateSnappingJoints = component.data.Read(ParameterGenerateSnappingJoints);
                productPanelConstructor.meshBakers = meshBakerSetups;

                resultAggregator.AddResult(TranscodeResult.Success);
            }

            return resultAggregator.GetAggregatedResult();
        }
    }
}
