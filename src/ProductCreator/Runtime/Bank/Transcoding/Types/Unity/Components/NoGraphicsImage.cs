/*
 * Records and restores the presence of a UnityTools NoGraphicsImage component. The record holds
 * only the owning game object id and the type code, with no parameters. ProductToBank therefore
 * needs just the game object's id, and BankToProduct just adds a fresh component to the found
 * object. As in the sibling converters, items this code does not own, or cannot handle yet, are
 * put back on the remaining queue for other converters or a later pass.
 */
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;

using UnityTools.UnityRuntime.UI;

using Component = UnityEngine.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static class NoGraphicsImage
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.NoGraphicsImage;

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            TranscodeResultAggregator results = new();

            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var genericComponent = task.remainingComponents.Dequeue();

                // Matching uses the fully qualified UnityTools type, so only that component class
                // or a subclass of it is taken here.
                if (genericComponent is not UnityTools.UnityRuntime.UI.NoGraphicsImage unityNoGraphicsImage)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetByUnityObject(unityNoGraphicsImage.gameObject,
                    out int objectId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                // No data is written; the type code alone says which component to rebuild.
                Data.Component component = Data.Component.Create(objectId, MyTypeCode);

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

                // The new component keeps its default property values, since the record carries
                // none.
                gameObject.AddComponent<UnityTools.UnityRuntime.UI.NoGraphicsImage>();

                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
