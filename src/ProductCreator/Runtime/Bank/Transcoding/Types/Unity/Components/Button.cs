/*
 * Converts Unity UI Button components into bank records and back; no button settings are carried,
 * only which game object holds a button. Each pass visits every component queued at its start
 * once. Entries of another kind, or on a game object that has no id yet, go back to the end of the
 * queue with their result. Each visit adds a result to the aggregator that is returned.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components {
    internal static class Button {
        private const Data.Component.TypeCode my_type_code = Data.Component.TypeCode.Button;
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            // The count is read once, so entries put back are not revisited in this pass. On an
            // empty queue n is -1 and the body never runs.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var component = task.remainingComponents.Dequeue();

                if (!(component is UnityEngine.UI.Button componentObject)) {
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


                // The record holds only the game object id and the type code, and no data
                // parameters are written for a button.
                var c = Data.Component.Create(gameObjectId, Data.Component.TypeCode.Button);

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

                if (c.componentTypeCode != Data.Component.TypeCode.Button) {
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
                
                // Because nothing was stored, every property of the restored button keeps Unity's
                // default value.
                gameObject.AddComponent<UnityEngine.UI.Button>();

                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
    }
}
