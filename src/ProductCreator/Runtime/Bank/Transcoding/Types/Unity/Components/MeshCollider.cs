/*
 * Converts Unity MeshCollider components into bank records that hold a collider id and the id of
 * their shared mesh, and rebuilds colliders from them. Each pass visits the components queued at
 * its start once, and anything not yet resolvable goes back to the end of the queue. A collider
 * whose mesh has no id also pushes that mesh onto remainingMeshes. Mesh's ProductToBank drains
 * that queue and assigns ids, so the collider can succeed when it is retried after that has run.
 * The aggregator's combined result is returned.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components {
    internal static class MeshCollider {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.MeshCollider;
        
        /// <summary>
        /// Keys for the collider's own id and its mesh's id; reading and writing must use the same
        /// descriptors.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterColliderId = new ParameterDescriptor<int>("collider_id");
        private static readonly ParameterDescriptor<int> ParameterMeshId = new ParameterDescriptor<int>("mesh_id");
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            // The starting count bounds the pass, so a collider waiting on its mesh is not retried
            // in a tight loop.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var component = task.remainingComponents.Dequeue();

                if (!(component is UnityEngine.MeshCollider componentObject)) {
                    task.remainingComponents.Enqueue(component);
                    aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetByUnityObject(componentObject.gameObject, out var gameObjectId);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(component);
                    aggregator.AddResult(result);
                    continue;
                }

                // The mesh lookup comes after the game object lookup, so a collider missing both
                // is put back only once, for the game object.
                result = task.idGenerators.meshes.TryGetByUnityObject(componentObject.sharedMesh, out var meshId);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(component);
                    // The mesh is queued for conversion as well, so it is not left without an id.
                    // The same mesh can be queued more than once, but Mesh's ProductToBank skips
                    // meshes that already have an id.
                    task.remainingMeshes.Enqueue(componentObject.sharedMesh);
                    aggregator.AddResult(result);
                    continue;
                }

                // The collider id is generated only after both lookups pass, so a retried collider
                // gets exactly one id.
                task.idGenerators.colliders.GenerateIdAndAdd(componentObject, out var colliderId);

                var c = Data.Component.Create(gameObjectId, Data.Component.TypeCode.MeshCollider);
                
                c.data
                    .Write(ParameterColliderId, colliderId)
                    .Write(ParameterMeshId, meshId);
                
                
                task.result.components.Add(c);
                
                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
        
        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
            var aggregator = new TranscodeResultAggregator();
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var c = task.remainingComponents.Dequeue();

                if (c.componentTypeCode != Data.Component.TypeCode.MeshCollider) {
                    task.remainingComponents.Enqueue(c);
                    aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetById(c.gameObjectId, out var gameObject);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(c);
                    aggregator.AddResult(result);
                    continue;
                }

                // The mesh must already be registered under the stored id, for example by Mesh's
                // BankToProduct; until then the record waits.
                result = task.idGenerators.meshes.TryGetById(c.data.Read(ParameterMeshId), out var mesh);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(c);
                    aggregator.AddResult(result);
                    continue;
                }
                
                var platformCollider = gameObject.AddComponent<UnityEngine.MeshCollider>();

                platformCollider.sharedMesh = mesh;

                // Registers the new collider under its bank id so later lookups by that id return
                // it.
                task.idGenerators.colliders.Add(c.data.Read(ParameterColliderId), platformCollider);

                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
    }
}
