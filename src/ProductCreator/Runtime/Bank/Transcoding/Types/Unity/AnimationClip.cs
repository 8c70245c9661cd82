/*
 * Converts animation clips between Unity and bank form. Going to the bank, every queued clip is
 * reported unsupported, so any clip makes the run fail. Going back, each stored clip is rebuilt
 * curve by curve and registered under its stored id. Helpers map keyframes and curve binding types
 * both ways.
 */
using System;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using UnityEngine;
using AnimationClip = UnityEngine.AnimationClip;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity
{
    /// <summary>
    /// Inside this class the name AnimationClip means the class itself, so Unity and bank types are
    /// written fully qualified.
    /// </summary>
    static class AnimationClip
    {
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            // Each clip is removed and marked NotSupported, so the aggregate is NotSupported when
            // any clip was queued, or NoneOfMyBusiness when none was.
            while (task.remainingAnimationClips.Count > 0)
            {
                task.remainingAnimationClips.Dequeue();
                resultAggregator.AddResult(TranscodeResult.CreateNotSupported("AnimationClip is not supported outside editor"));
            }
            return resultAggregator.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();
            while (task.remainingAnimationClips.Count > 0)
            {
                // Set when any curve's binding type cannot be mapped; such a clip gets no Success
                // result and is not registered.
                var notSupported = false;
                var animationClipData = task.remainingAnimationClips.Dequeue();
                var animationClip = new UnityEngine.AnimationClip();
                animationClip.name = animationClipData.name;
                foreach (var curveData in animationClipData.curves)
                {
                    var animationCurve = new AnimationCurve();
                    // The NotSupported result is added once per unmapped curve. The aggregate is
                    // then NotSupported, and Root stops the run.
                    if (!TryBankToProduct(curveData.bindingType, out var type))
                    {
                        resultAggregator.AddResult(TranscodeResult.CreateNotSupported($"AnimationClip Curve Binding Type {curveData.bindingType} not supported"));
                        notSupported = true;
                    }
                    foreach (var key in curveData.keys)
                    {
                        // Keys are added in stored order; AddKey places each by its time.
                        animationCurve.AddKey(BankToProduct(key));
                    }
                    animationClip.SetCurve(curveData.relativePath, type, curveData.propertyName, animationCurve);
                }

                // Only a clip with every binding mapped is registered, so references to a failed
                // clip cannot resolve.
                if (!notSupported)
                {
                    // Add throws if this id or clip is already registered in this task.
                    task.idGenerators.animationClips.Add(animationClipData.id, animationClip);
                    resultAggregator.AddResult(TranscodeResult.Success);
                }
            }
            return resultAggregator.GetAggregatedResult();
        }

        /// <summary>
        /// Copies the six keyframe fields one to one; the bank key is a struct filled field by
        /// field.
        /// </summary>
        static global::ProductCreator.Runtime.Bank.Data.AnimationClip.Key ProductToBank(Keyframe unityKeyframe)
        {
            global::ProductCreator.Runtime.Bank.Data.AnimationClip.Key bankKey;
            bankKey.time = unityKeyframe.time;
            bankKey.value = unityKeyframe.value;
            bankKey.inTangent = unityKeyframe.inTangent;
            bankKey.outTangent = unityKeyframe.outTangent;
            bankKey.inWeight = unityKeyframe.inWeight;
            bankKey.outWeight = unityKeyframe.outWeight;
            return bankKey;
        }

        static Keyframe BankToProduct(global::ProductCreator.Runtime.Bank.Data.AnimationClip.Key key)
        {
            // Uses the six-argument Keyframe constructor, so weights come back along with
            // tangents.
            return new Keyframe(key.time, key.value, key.inTangent, key.outTangent, key.inWeight, key.outWeight);
        }

        /// <summary>
        /// Checks exact type equality, so RectTransform maps to RectTransform even though it
        /// derives from Transform. Any other type returns false with the default binding.
        /// </summary>
        static bool TryProductToBank(Type type, out global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType curveBindingType)
        {
            if (type == typeof(UnityEngine.Transform))
            {
                curveBindingType = global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.Transform;
                return true;
            }
            if (type == typeof(UnityEngine.RectTransform))
            {
                curveBindingType = global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.RectTransform;
                return true;
            }
            if (type == typeof(UnityEngine.GameObject))
            {
                curveBindingType = global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.GameObject;
                return true;
            }
            curveBindingType = default;
            return false;
        }

        /// <summary>
        /// Reverse of TryProductToBank for the same three kinds; any other value gives a null type
        /// and false.
        /// </summary>
        static bool TryBankToProduct(global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType curveBindingType, out Type type)
        {
            switch (curveBindingType)
            {
                case global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.Transform:
                    type = typeof(UnityEngine.Transform);
                    return true;
                case global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.RectTransform:
                    type = typeof(UnityEngine.RectTransform);
                    return true;
                case global::ProductCreator.Runtime.Bank.Data.AnimationClip.CurveBindingType.GameObject:
                    type = typeof(UnityEngine.GameObject);
                    return true;
                default:
                    type = default;
                    return false;
            }
        }
    }
}
