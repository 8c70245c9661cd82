/*
 * Converts box mesh generator options in both directions between scene components and bank
 * records, storing the option id, the id of the GameObject that holds the mesh filter, and the
 * corner radius. Each direction makes one pass over the task's queue. Components of another kind,
 * or whose referenced objects are not ready yet, are requeued, and one result per item goes to an
 * aggregator. When rebuilding the scene component, every reference is resolved before
 * AddComponent, so a failed attempt leaves nothing on the parent.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
    internal static class BoxMeshGenerator
    {
        private const Component.TypeCode MyTypeCode = Component.TypeCode.BoxMeshGenerator;

        private static readonly ParameterDescriptor<SerializableGuid>
            ParameterOptionId = new("option_id");

        /// <summary>
        /// The mesh filter is stored as its GameObject's id; on read, the MeshFilter is taken from
        /// that object.
        /// </summary>
        private static readonly ParameterDescriptor<int>
            ParameterMeshFilterGameObjectId = new("mesh_filter_game_object_id");

        private static readonly ParameterDescriptor<float>
            ParameterCornerRadius = new("corner_radius");

        /// <summary>
        /// Turns each queued BoxMeshGenerator into a bank Component keyed by its parent's id and
        /// appends it to task.result.components.
        /// </summary>
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var aggregatedResult = new TranscodeResultAggregator();
            // The iteration count is fixed at entry, so components requeued in this pass are not
            // seen again until the next call.
            for (int i = 0, last = task.remainingComponents.Count - 1; i <= last; i++)
            {
                var component = task.remainingComponents.Dequeue();
                // Components of any other type are requeued untouched as NoneOfMyBusiness.
                if (component is not Shared.Options.BoxMeshGenerator sourceComponent)
                {
                    //Uh oh, it was not what we were expecting. Let's put it back in the queue.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The parent and the mesh filter's GameObject must both already have ids; either
                // failure requeues the component with that lookup's result.
                var parentResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.gameObject, out var parentId);
                if (parentResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(parentResult);
                    continue;
                }

                var meshFilterResult = task.idGenerators.gameObjects.TryGetByUnityObject(
                    sourceComponent.meshFilter.gameObject, out var meshFilterId);
                if (meshFilterResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(meshFilterResult);
                    continue;
                }

                //Write
                var destComponent = Component.Create(parentId, Component.TypeCode.BoxMeshGenerator);
                // All three parameters are written in one chain once both ids are known.
                var destData = destComponent.data
                    .Write(ParameterOptionId, sourceComponent.optionId)
                    .Write(ParameterMeshFilterGameObjectId, meshFilterId)
                    .Write(ParameterCornerRadius, sourceComponent.cornerRadius);

                // The component is appended only on full success, so the result never gets an
                // entry with an unresolved id.
                task.result.components.Add(destComponent);
                aggregatedResult.AddResult(TranscodeResult.Success);
            }

            return aggregatedResult.GetAggregatedResult();
        }

        /// <summary>
        /// Adds a BoxMeshGenerator to the GameObject named by the record and fills it from the
        /// stored parameters; nothing is appended to a result list.
        /// </summary>
        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var aggregatedResult = new TranscodeResultAggregator();
            for (int i = 0, last = task.remainingComponents.Count - 1; i <= last; i++)
            {
                var component = task.remainingComponents.Dequeue();
                // Records are matched by type code; others are requeued as NoneOfMyBusiness.
                if (component.componentTypeCode != Component.TypeCode.BoxMeshGenerator)
                {
                    //Uh oh, it was not what we were expecting. Let's put it back in the queue.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The parent id and the mesh filter id must both resolve to objects before
                // anything is created.
                var parentResult = task.idGenerators.gameObjects.TryGetById(
                    component.gameObjectId, out var parentGameObject);
                if (parentResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(parentResult);
                    continue;
                }

                var meshFilterResult = task.idGenerators.gameObjects.TryGetById(
                    component.data.Read(ParameterMeshFilterGameObjectId), out var meshFilterGameObject);
                if (meshFilterResult.type != TranscodeResult.ResultType.Success)
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(meshFilterResult);
                    continue;
                }

                // A resolved object without a MeshFilter counts as not ready yet and is retried
                // later, not rejected.
                if (!meshFilterGameObject.TryGetComponent(out UnityEngine.MeshFilter meshFilter))
                {
                    //Place it back in the queue, it's not time yet.
                    task.remainingComponents.Enqueue(component);
                    aggregatedResult.AddResult(
                        TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<MeshFilter> failed"));
                    continue;
                }

                // AddComponent comes after every check, so unlike BentMesh no cleanup is needed on
                // failure.
                var destComponent = parentGameObject.AddComponent<Shared.Options.BoxMeshGenerator>();
                destComponent.optionId = component.data.Read(ParameterOptionId);
                destComponent.meshFilter = meshFilter;
                destComponent.cornerRadius = component.data.Read(ParameterCornerRadius);

                aggregatedResult.AddResult(TranscodeResult.Success);
            }

            return aggregatedResult.GetAggregatedResult();
        }
    }
}
