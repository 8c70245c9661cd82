/*
 * Converts materials between Unity and bank form, storing only the name and shader name. Going to
 * the bank, a material queued more than once is recorded once and reported as success each time.
 * Going back, each record becomes a new material using the named shader, registered under its
 * stored id.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity
{
    static class Material
    {
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            while (task.remainingMaterials.Count > 0)
            {
                var material = task.remainingMaterials.Dequeue();
                // Success here means the material already has an id, or is null and maps to -1;
                // either way no new record is made.
                if (task.idGenerators.materials.TryGetByUnityObject(material, out _).type != TranscodeResult.ResultType.Success)
                {
                    task.idGenerators.materials.GenerateIdAndAdd(material, out var objID);

                    global::ProductCreator.Runtime.Bank.Data.Material materialData;
                    materialData.id = objID;
                    materialData.name = material.name;
                    // Only the shader's name is kept, so property values are not stored here.
                    materialData.shaderName = material.shader.name;

                    task.result.materials.Add(materialData);
                }
                resultAggregator.AddResult(TranscodeResult.Success);
            }
            return resultAggregator.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            while (task.remainingMaterials.Count > 0)
            {
                var materialData = task.remainingMaterials.Dequeue();
                // Shader.Find returns null when no shader of that name is loaded.
                var shader = Shader.Find(materialData.shaderName);
                if (shader == null)
                {
                    Debug.LogWarning($"Shader '{materialData.shaderName}' not found for material '{materialData.name}'.");
                    // Falls back to Unity's built-in error shader with a warning, so a missing
                    // shader does not stop the run.
                    shader = Shader.Find("Hidden/InternalErrorShader");
                }
                var material = new UnityEngine.Material(shader);
                material.name = materialData.name;
                // Add throws if this id is already registered in this task.
                task.idGenerators.materials.Add(materialData.id, material);
                resultAggregator.AddResult(TranscodeResult.Success);
            }
            return resultAggregator.GetAggregatedResult();
        }
    }
}
