/*
 * Carries Unity SkinnedMeshRenderer components between a product's scene and bank records, in the
 * same shape MeshRenderer uses but under its own type code. ProductToBank turns each queued
 * skinned renderer into a record holding its game object id, its first material id and the ids of
 * its other materials. BankToProduct resolves those ids and adds a SkinnedMeshRenderer with the
 * materials in their original order. Each call makes one pass over the queue, returns unfinished
 * entries to its tail, and hands one result per entry to the aggregator, whose combined result is
 * returned.
 */
using System.Linq;
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;
using UnityEngine.UI;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static class SkinnedMeshRenderer
    {
        /// <summary>
        /// A code separate from MeshRenderer's keeps the two renderer kinds from claiming each
        /// other's records in BankToProduct.
        /// </summary>
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.SkinnedMeshRenderer;

        private static readonly ParameterDescriptor<int> ParameterMaterialId = new("material_id");
        /// <summary>The materials of the submeshes after the first, whose material stays under material_id.</summary>
        private static readonly ParameterDescriptor<int[]> ParameterOtherMaterialIds = new("other_material_ids");

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            TranscodeResultAggregator results = new();

            // n is fixed from the count before any dequeue, so the pass ends after the original
            // entries even though rejected ones are re-enqueued. For 4 entries the body runs 4
            // times.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var genericComponent = task.remainingComponents.Dequeue();

                // The pattern match also rejects a plain MeshRenderer, which is a separate Unity
                // type.
                if (genericComponent is not UnityEngine.SkinnedMeshRenderer unitySkinnedMeshRenderer)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetByUnityObject(
                    unitySkinnedMeshRenderer.gameObject,
                    out int objectId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    // The renderer goes back with the lookup's result so it can be tried again
                    // after its game object has an id.
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                result = task.idGenerators.materials.TryGetByUnityObject(unitySkinnedMeshRenderer.sharedMaterial,
                    out int sharedMaterialId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    // The unresolved first material is queued so it can be assigned an id before
                    // this renderer is tried again.
                    task.remainingMaterials.Enqueue(unitySkinnedMeshRenderer.sharedMaterial);
                    results.AddResult(result);
                    continue;
                }

                // For a renderer with materials [A, B], sharedMaterial is A and this array is [B].
                // The record keeps the two apart under two parameters.
                var otherMaterials = unitySkinnedMeshRenderer.sharedMaterials.Skip(1).ToArray();
                result = task.idGenerators.materials.TryGetByUnityObjects(otherMaterials, out int[] otherMaterialIds);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    // The whole tail is queued because the failed array lookup gives no
                    // per-material detail.
                    foreach (var otherMaterial in otherMaterials)
                        task.remainingMaterials.Enqueue(otherMaterial);
                    results.AddResult(result);
                    continue;
                }

                // Created only once every id is known; a failed entry adds nothing to task.result.
                Data.Component component = Data.Component.Create(objectId, MyTypeCode);
                component.data.Write(ParameterMaterialId, sharedMaterialId);
                component.data.Write(ParameterOtherMaterialIds, otherMaterialIds);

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

                // The target game object must already be registered with the id generator;
                // otherwise the record waits in the queue.
                var result =
                    task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out UnityEngine.GameObject gameObject);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                result = task.idGenerators.materials.TryGetById(component.data.Read(ParameterMaterialId),
                    out UnityEngine.Material sharedMaterial);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                // Both material lookups must pass before anything is changed on the game object.
                result = task.idGenerators.materials.TryGetByIds(component.data.Read(ParameterOtherMaterialIds),
                    out UnityEngine.Material[] otherMaterials);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                // Adding the component is the last step, so a failure earlier in the iteration
                // leaves the game object untouched and a later retry adds just one renderer.
                var skinnedMeshRenderer = gameObject.AddComponent<UnityEngine.SkinnedMeshRenderer>();
                // The first material goes back in front: A with [B] becomes [A, B], the order read
                // in ProductToBank.
                skinnedMeshRenderer.sharedMaterials = otherMaterials.Prepend(sharedMaterial).ToArray();

                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
