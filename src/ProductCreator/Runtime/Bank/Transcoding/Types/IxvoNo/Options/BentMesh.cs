/*
 * Converts bent-mesh option components in both directions between their scene form and a bank
 * Component record, with one static method per direction, each marked with an attribute. Both
 * methods make a single pass over the task's queue of pending components. Components of another
 * kind, and ones whose referenced GameObjects cannot be resolved yet, go back to the end of the
 * queue with a non-success result. Scene references are stored as integer GameObject ids from
 * task.idGenerators.gameObjects and turned back into objects through the same generator, so a
 * referenced object must be registered before this component can convert. The elements mode
 * decides whether the strips group or the tubes group of parameters is written and read.
 */
using System;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using Object = UnityEngine.Object;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
    /// <summary>
    /// Holds only readonly descriptors and no mutable state, so the two methods can be called in
    /// any order.
    /// </summary>
    internal static class BentMesh
    {
        private const Component.TypeCode MyTypeCode = Component.TypeCode.BentMesh;

        /// <summary>
        /// Each descriptor pairs a bank key with a value type. ProductToBank writes with the same
        /// instance that BankToProduct reads with, so a key and its type must stay the same in both
        /// directions.
        /// </summary>
        private static readonly ParameterDescriptor<SerializableGuid>
            ParameterOptionId = new("option_id");

        private static readonly ParameterDescriptor<string>
            ParameterLocalizationKey = new("localization_key");

        /// <summary>
        /// The GameObjectId parameters hold ids issued by task.idGenerators.gameObjects, not Unity
        /// references; BankToProduct turns them back into objects with TryGetById.
        /// </summary>
        private static readonly ParameterDescriptor<int>
            ParameterBentMeshFilterGameObjectId = new("bent_mesh_filter_game_object_id");

        private static readonly ParameterDescriptor<int>
            ParameterLeftEdgeTransformGameObjectId = new("left_edge_transform_game_object_id");

        private static readonly ParameterDescriptor<int>
            ParameterRightEdgeTransformGameObjectId = new("right_edge_transform_game_object_id");

        /// <summary>
        /// Bend mode and elements mode are stored as int casts of their enums and are narrowed
        /// through byte when read back.
        /// </summary>
        private static readonly ParameterDescriptor<int>
            ParameterBendMode = new("bend_mode");

        private static readonly ParameterDescriptor<float>
            ParameterDefaultValue = new("default_value");

        private static readonly ParameterDescriptor<float>
            ParameterMinValue = new("min_value");

        private static readonly ParameterDescriptor<float>
            ParameterMaxValue = new("max_value");

        private static readonly ParameterDescriptor<float>
            ParameterStepValue = new("step_value");

        private static readonly ParameterDescriptor<float>
            ParameterMeshLength = new("mesh_length");

        private static readonly ParameterDescriptor<int>
            ParameterElementsMode = new("elements_mode");

        /// <summary>
        /// The strips parameters are written only when the elements mode is Strips, and read only
        /// in that mode.
        /// </summary>
        private static readonly ParameterDescriptor<float>
            ParameterStripsMeshHeight = new("strips_mesh_height");

        private static readonly ParameterDescriptor<int>
            ParameterStripsElementGameObjectID = new("strips_element_game_object_id");

        private static readonly ParameterDescriptor<int>
            ParameterStripsElementsCount = new("strips_elements_count");

        private static readonly ParameterDescriptor<float>
            ParameterStripsElementHeight = new("strips_element_height");

        private static readonly ParameterDescriptor<float>
            ParameterStripsElementDeepOffset = new("strips_element_deep_offset");

        /// <summary>
        /// The tubes parameters, down to the bottom tube filter id, are written and read only in
        /// Tubes mode.
        /// </summary>
        private static readonly ParameterDescriptor<float>
            ParameterTubesMeshHeightDefault1 = new("tubes_mesh_height_default_1");

        private static readonly ParameterDescriptor<float>
            ParameterTubesMeshHeightDefault2 = new("tubes_mesh_height_default_2");

        private static readonly ParameterDescriptor<float>
            ParameterTubesRadius = new("tubes_radius");

        private static readonly ParameterDescriptor<int>
            ParameterTubesTopTubeMeshFilterGameObjectId = new("tubes_top_tube_mesh_filter_game_object_id");

        private static readonly ParameterDescriptor<int>
            ParameterTubesBottomTubeMeshFilterGameObjectId = new("tubes_bottom_tube_mesh_filter_game_object_id");

        /// <summary>
        /// Turns each queued BentMesh into a bank Component keyed by its parent's id and appends it
        /// to task.result.components. The returned value is the aggregate of exactly one result per
        /// dequeued item.
        /// </summary>
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var aggregatedResult = new TranscodeResultAggregator();
            // last is fixed from the count at entry, so items put back during the loop are not
            // dequeued again in this call. With 3 queued items the loop runs exactly 3 times,
            // however many of them are re-enqueued.
            for (int i = 0, last = task.remainingComponents.Count - 1; i <= last; i++)
            {
                var component = task.remainingComponents.Dequeue();
                // Anything that is not a BentMesh goes back to the end untouched and counts as
                // NoneOfMyBusiness, which leaves it for another converter.
                if (component is not Shared.Options.BentMesh sourceComponent)
                {
                    //Uh oh, it was not what we were expecting. Let's put it back in the queue.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The owning GameObject must already have an id. If it does not, the lookup's own
                // result is recorded and the component waits in the queue.
                var parentResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.gameObject, out var parentId);
                if (parentResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(parentResult);
                    continue;
                }

                // The bent mesh filter's GameObject must be registered too; the filter is stored
                // by its GameObject id, not as a component reference.
                var bentMeshFilterResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.bentMeshFilter.gameObject, out var bentMeshFilterId);
                if (bentMeshFilterResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(bentMeshFilterResult);
                    continue;
                }

                // An unset edge transform is passed as null instead of being dereferenced.
                // TryGetByUnityObject decides whether that succeeds, and any non-success result
                // requeues the component.
                var leftEdgeTransformResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.leftEdgeTransform == null ? null : sourceComponent.leftEdgeTransform.gameObject, 
                    out var leftEdgeTransformId);
                if (leftEdgeTransformResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(leftEdgeTransformResult);
                    continue;
                }

                // The right edge gets the same null handling as the left edge. It is looked up
                // only after the left edge has succeeded.
                var rightEdgeTransformResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.rightEdgeTransform == null ? null : sourceComponent.rightEdgeTransform.gameObject, 
                    out var rightEdgeTransformId);
                if (rightEdgeTransformResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(rightEdgeTransformResult);
                    continue;
                }

                //Write
                var destComponent = Component.Create(parentId, Component.TypeCode.BentMesh);
                // The shared fields are written first. The enum fields are cast to int to match
                // their int descriptors.
                var destData = destComponent.data
                    .Write(ParameterOptionId, sourceComponent.optionId)
                    .Write(ParameterLocalizationKey, sourceComponent.localizationKey)
                    .Write(ParameterBentMeshFilterGameObjectId, bentMeshFilterId)
                    .Write(ParameterLeftEdgeTransformGameObjectId, leftEdgeTransformId)
                    .Write(ParameterRightEdgeTransformGameObjectId, rightEdgeTransformId)
                    .Write(ParameterBendMode, (int)sourceComponent.bendMode)
                    .Write(ParameterDefaultValue, sourceComponent.defaultValue)
                    .Write(ParameterMinValue, sourceComponent.minValue)
                    .Write(ParameterMaxValue, sourceComponent.maxValue)
                    .Write(ParameterStepValue, sourceComponent.stepValue)
                    .Write(ParameterMeshLength, sourceComponent.meshLength)
                    .Write(ParameterElementsMode, (int)sourceComponent.elementsMode);

                // Only Strips and Tubes add extra parameters. Any other mode value falls through
                // with just the shared fields.
                switch (sourceComponent.elementsMode)
                {
                    case Shared.Options.BentMesh.ElementsMode.Strips:
                    {
                        var stripsElementResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                            sourceComponent.strips.element == null ? null : sourceComponent.strips.element.gameObject,
                            out var stripsElementId);
                        // A failure here comes after the bank component was created but before it
                        // was added to the result, so that component is dropped and is rebuilt
                        // from scratch on the next attempt.
                        if (stripsElementResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(stripsElementResult);
                            continue;
                        }

                        // The strips group is written onto the same component data that already
                        // holds the shared fields.
                        destData = destComponent.data
                            .Write(ParameterStripsMeshHeight, sourceComponent.strips.meshHeight)
                            .Write(ParameterStripsElementGameObjectID, stripsElementId)
                            .Write(ParameterStripsElementsCount, sourceComponent.strips.elementsCount)
                            .Write(ParameterStripsElementHeight, sourceComponent.strips.elementHeight)
                            .Write(ParameterStripsElementDeepOffset, sourceComponent.strips.elementDeepOffset);
                        break;
                    }
                    case Shared.Options.BentMesh.ElementsMode.Tubes:
                    {
                        // Both tube mesh filters must resolve, the top before the bottom, and
                        // either failure requeues the whole component.
                        var tubesTopTubeMeshFilterResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                            sourceComponent.tubes.topTubeMeshFilter.gameObject,
                            out var tubesTopTubeMeshFilterId);
                        if (tubesTopTubeMeshFilterResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(tubesTopTubeMeshFilterResult);
                            continue;
                        }

                        var tubesBottomTubeMeshFilterResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                            sourceComponent.tubes.bottomTubeMeshFilter.gameObject,
                            out var tubesBottomTubeMeshFilterId);
                        if (tubesBottomTubeMeshFilterResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(tubesBottomTubeMeshFilterResult);
                            continue;
                        }

                        // The tubes group is written only after both filter ids are known.
                        destData = destComponent.data
                            .Write(ParameterTubesTopTubeMeshFilterGameObjectId, tubesTopTubeMeshFilterId)
                            .Write(ParameterTubesBottomTubeMeshFilterGameObjectId, tubesBottomTubeMeshFilterId)
                            .Write(ParameterTubesMeshHeightDefault1, sourceComponent.tubes.meshHeightDefault1)
                            .Write(ParameterTubesMeshHeightDefault2, sourceComponent.tubes.meshHeightDefault2)
                            .Write(ParameterTubesRadius, sourceComponent.tubes.radius);
                        break;
                    }
                }

                // The component is added only after every lookup it needs has succeeded, so no
                // entry is appended while one of its ids is still unknown.
                task.result.components.Add(destComponent);
                aggregatedResult.AddResult(TranscodeResult.Success);
            }

            // Requeued items contribute their failure or NoneOfMyBusiness results to this
            // aggregate alongside the successes.
            return aggregatedResult.GetAggregatedResult();
        }

        /// <summary>
        /// Rebuilds a BentMesh on the GameObject whose id the record names and resolves every
        /// stored id back to an object. The output is the Unity component added to that parent;
        /// unlike ProductToBank, nothing is added to a result list.
        /// </summary>
        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var aggregatedResult = new TranscodeResultAggregator();
            // This uses the same one-pass bound as ProductToBank: items requeued here wait for a
            // later call.
            for (int i = 0, last = task.remainingComponents.Count - 1; i <= last; i++)
            {
                var component = task.remainingComponents.Dequeue();
                // Records are filtered by their type code, because bank records are not
                // distinguished by class.
                if (component.componentTypeCode != Component.TypeCode.BentMesh)
                {
                    //Uh oh, it was not what we were expecting. Let's put it back in the queue.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The parent GameObject must already exist for the stored id, or the record waits.
                var parentResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var parentGameObject);
                if (parentResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(parentResult);
                    continue;
                }

                // The stored filter id is resolved to its GameObject first, and the MeshFilter on
                // it is looked up after that.
                var bentMeshFilterIdResult = task.idGenerators.gameObjects.TryGetById(component.data.Read(ParameterBentMeshFilterGameObjectId),
                    out var bentMeshFilterGameObject);
                if (bentMeshFilterIdResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(bentMeshFilterIdResult);
                    continue;
                }

                // A resolved object that has no MeshFilter yet is also treated as not ready, so
                // the record can wait until that component exists.
                if (!bentMeshFilterGameObject.TryGetComponent<MeshFilter>(out var bentMeshFilter))
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(
                        TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<MeshFilter> failed"));
                    continue;
                }

                // If an edge id resolves successfully to a null object, the null check in the
                // assignment below keeps that edge transform null instead of rejecting the record.
                var leftEdgeTransformIdResult = task.idGenerators.gameObjects.TryGetById(component.data.Read(ParameterLeftEdgeTransformGameObjectId),
                    out var leftEdgeTransformGameObject);
                if (leftEdgeTransformIdResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(leftEdgeTransformIdResult);
                    continue;
                }
                
                // The right edge is resolved after the left edge, and still before anything is
                // added to the parent.
                var rightEdgeTransformIdResult = task.idGenerators.gameObjects.TryGetById(component.data.Read(ParameterRightEdgeTransformGameObjectId),
                    out var rightEdgeTransformGameObject);
                if (rightEdgeTransformIdResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(rightEdgeTransformIdResult);
                    continue;
                }

                // Every lookup for the shared fields has succeeded before this point, so only the
                // mode-specific branches below need to undo this AddComponent.
                var destComponent = parentGameObject.AddComponent<Shared.Options.BentMesh>();
                destComponent.optionId = component.data.Read(ParameterOptionId);
                destComponent.localizationKey = component.data.Read(ParameterLocalizationKey);
                destComponent.bentMeshFilter = bentMeshFilter;
                destComponent.leftEdgeTransform = leftEdgeTransformGameObject == null ? null : leftEdgeTransformGameObject.transform;
                destComponent.rightEdgeTransform = rightEdgeTransformGameObject == null ? null : rightEdgeTransformGameObject.transform;
                // The stored int is narrowed to byte before the enum cast, so only its low 8 bits
                // count: 1 stays 1, and 257 also becomes 1.
                destComponent.bendMode = (Shared.Enums.MeshBendMode)(byte)component.data.Read(ParameterBendMode);
                destComponent.defaultValue = component.data.Read(ParameterDefaultValue);
                destComponent.minValue = component.data.Read(ParameterMinValue);
                destComponent.maxValue = component.data.Read(ParameterMaxValue);
                destComponent.stepValue = component.data.Read(ParameterStepValue);
                destComponent.meshLength = component.data.Read(ParameterMeshLength);
                // The elements mode uses the same byte narrowing, and its value then selects the
                // branch below.
                destComponent.elementsMode = (Shared.Options.BentMesh.ElementsMode)(byte)component.data.Read(ParameterElementsMode);

                // The switch runs on the value just read back, so the record's own elements mode
                // decides which parameter group is read.
                switch (destComponent.elementsMode)
                {
                    case Shared.Options.BentMesh.ElementsMode.Strips:
                    {
                        // The strips element id may resolve to a null object; the initializer
                        // below then leaves element null.
                        var stripsElementIdResult = task.idGenerators.gameObjects.TryGetById(
                            component.data.Read(ParameterStripsElementGameObjectID),
                            out var stripsElementGameObject);
                        if (stripsElementIdResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(stripsElementIdResult);
                            // The BentMesh is already on the parent, so it is destroyed
                            // immediately. Otherwise the retry would leave a second, half-filled
                            // BentMesh on the same GameObject.
                            Object.DestroyImmediate(destComponent);
                            continue;
                        }

                        // A fresh StripsConfig is assigned as a whole, and only after the element
                        // lookup has succeeded.
                        destComponent.strips = new Shared.Options.BentMesh.StripsConfig
                        {
                            meshHeight = component.data.Read(ParameterStripsMeshHeight),
                            element = stripsElementGameObject == null ? null : stripsElementGameObject.transform,
                            elementsCount = component.data.Read(ParameterStripsElementsCount),
                            elementHeight = component.data.Read(ParameterStripsElementHeight),
                            elementDeepOffset = component.data.Read(ParameterStripsElementDeepOffset)
                        };
                        break;
                    }
                    case Shared.Options.BentMesh.ElementsMode.Tubes:
                    {
                        // The top tube filter is resolved before the bottom one, as in
                        // ProductToBank.
                        var tubesTopTubeMeshFilterIdResult = task.idGenerators.gameObjects.TryGetById(
                            component.data.Read(ParameterTubesTopTubeMeshFilterGameObjectId),
                            out var tubesTopTubeMeshFilterGameObject);
                        if (tubesTopTubeMeshFilterIdResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(tubesTopTubeMeshFilterIdResult);
                            Object.DestroyImmediate(destComponent);
                            continue;
                        }

                        // The top tube object must carry a MeshFilter. This is checked before the
                        // bottom id is looked up, and a failure also destroys the added BentMesh.
                        if (!tubesTopTubeMeshFilterGameObject.TryGetComponent<MeshFilter>(out var tubesTopTubeMeshFilter))
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(
                                TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<MeshFilter> failed"));
                            Object.DestroyImmediate(destComponent);
                            continue;
                        }

                        // Each failure in the bottom tube's id lookup and MeshFilter check below
                        // also removes the added BentMesh before the record is requeued.
                        var tubesBottomTubeMeshFilterIdResult = task.idGenerators.gameObjects.TryGetById(
                            component.data.Read(ParameterTubesBottomTubeMeshFilterGameObjectId),
                            out var tubesBottomTubeMeshFilterGameObject);
                        if (tubesBottomTubeMeshFilterIdResult.type != TranscodeResult.ResultType.Success)
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(tubesBottomTubeMeshFilterIdResult);
                            Object.DestroyImmediate(destComponent);
                            continue;
                        }
                        if (!tubesBottomTubeMeshFilterGameObject.TryGetComponent<MeshFilter>(out var tubesBottomTubeMeshFilter))
                        {
                            //Place it back in the queue, it's not time yet.
                            task.remainingComponents.Enqueue(component);
                            aggregatedResult.AddResult(
                                TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<MeshFilter> failed"));
                            Object.DestroyImmediate(destComponent);
                            continue;
                        }

                        // A new TubesConfig is assigned only once both filters have been found.
                        destComponent.tubes = new Shared.Options.BentMesh.TubesConfig
                        {
                            topTubeMeshFilter = tubesTopTubeMeshFilter,
                            bottomTubeMeshFilter = tubesBottomTubeMeshFilter,
                            meshHeightDefault1 = component.data.Read(ParameterTubesMeshHeightDefault1),
                            meshHeightDefault2 = component.data.Read(ParameterTubesMeshHeightDefault2),
                            radius = component.data.Read(ParameterTubesRadius)
                        };
                        break;
                    }
                }

                //Done
                aggregatedResult.AddResult(TranscodeResult.Success);
            }

            // One result was added for every item dequeued in this pass, including the records
            // that were requeued.
            return aggregatedResult.GetAggregatedResult();
        }
    }
}
