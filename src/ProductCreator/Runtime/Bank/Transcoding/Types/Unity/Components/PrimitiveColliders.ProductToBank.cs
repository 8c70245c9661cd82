/*
 * Turns the Unity colliders of one type into bank components, one pass over the queue of
 * components not yet packed. Each collider whose game object already has an id becomes a
 * Data.Component carrying a fresh collider id and the properties the writer fills in. Components
 * of other types, and colliders whose object has no id yet, go back into the queue for another
 * pass or another transcoder.
 */
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static partial class PrimitiveCollider
    {
        /// <summary>
        /// Packs each collider of type T: registers it among the colliders (so that options can refer to it) and writes
        /// its id, which BankToProduct reads back, and its properties.
        /// </summary>
        private static TranscodeResult ProductToBank<T>(ref ProductToBankTask task,
            Data.Component.TypeCode typeCode,
            System.Action<T, Data.Component> propertiesWriter) where T : Collider
        {
            TranscodeResultAggregator results = new();

            // The count is taken once before the loop because skipped components go back to the
            // end of the queue, so each component present at the start is looked at exactly once.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var genericComponent = task.remainingComponents.Dequeue();

                if (genericComponent is not T unityCollider)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The collider's object must already have an id; if not, the collider is kept in
                // the queue and the lookup's result is passed on.
                var result = task.idGenerators.gameObjects.TryGetByUnityObject(unityCollider.gameObject, out int objectId);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                Data.Component component = Data.Component.Create(objectId, typeCode);
                // The collider id is made only after the object lookup succeeds, so a collider
                // that has to wait gets no id yet.
                task.idGenerators.colliders.GenerateIdAndAdd(unityCollider, out int colliderId);
                component.data.Write(ParameterColliderId, colliderId);
                propertiesWriter(unityCollider, component);

                task.result.components.Add(component);
                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
