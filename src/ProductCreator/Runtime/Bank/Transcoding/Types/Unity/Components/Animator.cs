/*
 * Converts Unity Animation components into bank component records and rebuilds them from those
 * records. Each direction makes one pass over the task's queue of pending components. An entry of
 * another kind, or one whose game object or clip has no id yet, goes back to the end of the queue,
 * and each visited entry adds one result to the aggregator that is returned. Going to the bank,
 * the animation gets a freshly generated id. Coming back, the rebuilt component is registered
 * under that stored id, so the id survives the round trip.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components {
    internal static class Animator {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.UnityAnimation;
        
        /// <summary>
        /// Bank keys for the animation's own id and for its clip's id; both directions must use the
        /// same descriptors or reads will not find the written values.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterAnimationId = new ParameterDescriptor<int>("animation_id");
        private static readonly ParameterDescriptor<int> ParameterAnimationClipId = new ParameterDescriptor<int>("animation_clip_id");
        
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            // n is taken from the count before the loop, so each entry queued at the start is
            // visited exactly once. Entries put back land behind the others and wait for the next
            // pass instead of being retried forever here.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var component = task.remainingComponents.Dequeue();

                if (!(component is UnityEngine.Animation componentObject)) {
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

                // The clip needs an id before the record can be written. When it has none, the
                // component waits, and the clip itself is pushed onto remainingAnimationClips so
                // it stays pending as well.
                result = task.idGenerators.animationClips.TryGetByUnityObject(componentObject.clip, out var animationClipId);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(component);
                    task.remainingAnimationClips.Enqueue(componentObject.clip);
                    aggregator.AddResult(result);
                    continue;
                }

                // The id is generated only after both lookups succeed, so a component that was put
                // back and retried is not given a second animation id.
                task.idGenerators.animations.GenerateIdAndAdd(componentObject, out var animationId);

                var c = Data.Component.Create(gameObjectId, Data.Component.TypeCode.UnityAnimation);
                
                c.data
                    .Write(ParameterAnimationId, animationId)
                    .Write(ParameterAnimationClipId, animationClipId);
                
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

                if (c.componentTypeCode != Data.Component.TypeCode.UnityAnimation) {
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

                result = task.idGenerators.animationClips.TryGetById(c.data.Read(ParameterAnimationClipId), out var animationClip);
                if (result.type != TranscodeResult.ResultType.Success) {
                    task.remainingComponents.Enqueue(c);
                    aggregator.AddResult(result);
                    continue;
                }

                var animation = gameObject.AddComponent<UnityEngine.Animation>();

                animation.clip = animationClip;
                
                // Registers the new component under the id it had in the bank, so later lookups by
                // that stored id return it.
                task.idGenerators.animations.Add(c.data.Read(ParameterAnimationId), animation);

                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
    }
}
