/*
 * Moves meshes between Unity and the bank by draining the task's mesh queue. Going to the bank,
 * each mesh without an id gets one and a data record of its geometry. Coming back, each record
 * becomes a new Unity mesh registered under its stored id. Each dequeued entry records a success.
 */
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity {
    internal static class Mesh {
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            while (task.remainingMeshes.Count > 0) {
                var r = task.remainingMeshes.Dequeue();
                
                

                // A mesh queued more than once, for example by several colliders, is written to
                // the bank only the first time it is seen.
                if (task.idGenerators.meshes.TryGetByUnityObject(r, out _).type != TranscodeResult.ResultType.Success) {
                    task.idGenerators.meshes.GenerateIdAndAdd(r, out var id);

                    task.result.meshes.Add(new ProductCreator.Runtime.Bank.Data.Mesh {
                        id = id,
                        name = r.name,
                        vertices = r.vertices,
                        normals = r.normals,
                        uv0 = r.uv,
                        triangles = r.triangles
                    });
                    
                }
                    
                // Success is recorded for duplicates too, since the mesh already has an id.
                aggregator.AddResult(TranscodeResult.Success);


            }

            return aggregator.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
            var aggregator = new TranscodeResultAggregator();
            while (task.remainingMeshes.Count > 0) {
                var data = task.remainingMeshes.Dequeue();
                
                var mesh = new UnityEngine.Mesh();

                mesh.name = data.name;
                // Vertices are assigned before triangles because Unity checks triangle indices
                // against the current vertex count.
                mesh.vertices = data.vertices;
                mesh.triangles = data.triangles;
                mesh.uv = data.uv0;
                mesh.normals = data.normals;

                mesh.RecalculateBounds();
                // Tangents are computed from the normals and UVs, so this call must come after
                // both are assigned.
                mesh.RecalculateTangents();

                task.idGenerators.meshes.Add(data.id, mesh);
                aggregator.AddResult(TranscodeResult.Success);
            }
            
            return aggregator.GetAggregatedResult();
        }
    }
}
