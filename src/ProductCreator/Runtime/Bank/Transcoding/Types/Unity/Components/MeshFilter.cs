/*
 * Converts mesh filters between live Unity components and bank component records, in both
 * directions. ProductToBank turns each MeshFilter in the task's queue into a record holding its
 * game object id and the id of its shared mesh. BankToProduct reads such records back, adds a
 * MeshFilter to the matching game object and assigns the mesh. Both directions need the task's id
 * generators to already know the game object and the mesh; when they do not, the item goes back on
 * the queue, so a later call can retry it once those ids exist.
 */
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;
using UnityEngine.UI;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static class MeshFilter
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.MeshFilter;

        /// <summary>
        /// Key under which the shared mesh id is stored in the record's data; both directions must
        /// use the same key for a round trip to work.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterMeshId = new("mesh_id");

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            TranscodeResultAggregator results = new();

            // n is fixed from the queue length at entry, so each item present at the start is
            // taken once; requeued items go to the back and are not seen again in this call. With
            // 3 queued items of which 1 is requeued, the loop runs 3 times and leaves 1 item.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var genericComponent = task.remainingComponents.Dequeue();

                if (genericComponent is not UnityEngine.MeshFilter unityMeshFilter)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetByUnityObject(unityMeshFilter.gameObject, out int objectId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                result = task.idGenerators.meshes.TryGetByUnityObject(unityMeshFilter.sharedMesh,
                    out int sharedMeshId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    // The mesh without an id is also queued in task.remainingMeshes; a mesh shared
                    // by several unresolved filters is queued once per filter.
                    task.remainingMeshes.Enqueue(unityMeshFilter.sharedMesh);
                    results.AddResult(result);
                    continue;
                }

                Data.Component component = Data.Component.Create(objectId, MyTypeCode);
                component.data.Write(ParameterMeshId, sharedMeshId);

                task.result.components.Add(component);
                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            TranscodeResultAggregator results = new();

            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (component.componentTypeCode != MyTypeCode)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result =
                    task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out UnityEngine.GameObject gameObject);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                // The mesh id read from the record must already be registered in the mesh id
                // generator, otherwise the record is requeued and no component is added.
                result = task.idGenerators.meshes.TryGetById(component.data.Read(ParameterMeshId),
                    out UnityEngine.Mesh sharedMesh);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                var meshFilter = gameObject.AddComponent<UnityEngine.MeshFilter>();
                meshFilter.sharedMesh = sharedMesh;

                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
