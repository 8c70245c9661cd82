/*
 * Converts GameObjects between Unity and bank form, keeping only id, name and the object's own
 * active flag. Going to the bank, each queued object gets a new id and a record in the result.
 * Going back, each record becomes a new GameObject registered under its stored id, for other
 * transcoders to look up.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;
using UnityEngine.UI;
using GameObject = UnityEngine.GameObject;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity
{
    static class GameObject
    {
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            while (task.remainingGameObjects.Count > 0)
            {
                var gameObject = task.remainingGameObjects.Dequeue();
                // Throws if the object is already registered. The new id is a random number from
                // 1000 to 9999, unique within this task.
                task.idGenerators.gameObjects.GenerateIdAndAdd(gameObject, out var objID);
                
                global::ProductCreator.Runtime.Bank.Data.GameObject gameObjectData;
                gameObjectData.id = objID;
                gameObjectData.name = gameObject.name;
                // activeSelf is the object's own flag, not its active state in the hierarchy.
                gameObjectData.enabled = gameObject.activeSelf;
                
                task.result.gameObjects.Add(gameObjectData);
                resultAggregator.AddResult(TranscodeResult.Success);
            }
            return resultAggregator.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            while (task.remainingGameObjects.Count > 0)
            {
                var gameObjectData = task.remainingGameObjects.Dequeue();
                // The object is created without a parent; parenting is not part of this record.
                var gameObject = new UnityEngine.GameObject(gameObjectData.name);
                gameObject.SetActive(gameObjectData.enabled);
                // Add throws if the stored id is already registered in this task.
                task.idGenerators.gameObjects.Add(gameObjectData.id, gameObject);
                resultAggregator.AddResult(TranscodeResult.Success);
            }
            return resultAggregator.GetAggregatedResult();
        }
    }
}
