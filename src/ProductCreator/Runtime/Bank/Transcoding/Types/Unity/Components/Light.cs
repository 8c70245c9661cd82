/*
 * Converts Unity Light components into bank records holding six settings and rebuilds lights from
 * them. Each pass visits the components queued at its start once. Entries of another kind, or
 * whose game object has no id yet, go back to the end of the queue with their result. Enum
 * settings travel as ints and the colour travels as a Vector4; the reading side reverses each of
 * these casts. The aggregator's combined result is returned.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components {
    internal static class Light {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.Light;
        
        /// <summary>
        /// LightType and LightRenderMode are stored as their integer enum values, so stored banks
        /// depend on Unity keeping that numbering.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterType = new ParameterDescriptor<int>("type");
        private static readonly ParameterDescriptor<float> ParameterRange = new ParameterDescriptor<float>("range");
        private static readonly ParameterDescriptor<float> ParameterSpotAngle = new ParameterDescriptor<float>("spot_angle");
        /// <summary>
        /// The colour is stored as a Vector4: r, g, b, a map to x, y, z, w. For example, Color(1,
        /// 0.5, 0, 1) is stored as (1, 0.5, 0, 1).
        /// </summary>
        private static readonly ParameterDescriptor<UnityEngine.Vector4> ParameterColor = new ParameterDescriptor<UnityEngine.Vector4>("color");
        private static readonly ParameterDescriptor<float> ParameterIntensity = new ParameterDescriptor<float>("intensity");
        private static readonly ParameterDescriptor<int> ParameterRenderMode = new ParameterDescriptor<int>("render_mode");
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            // n is fixed before the loop, so each light queued at the start is handled once and
            // lights put back wait for the next pass.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var component = task.remainingComponents.Dequeue();

                if (!(component is UnityEngine.Light componentObject)) {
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

                

                var c = Data.Component.Create(gameObjectId, Data.Component.TypeCode.Light);

                // Range and spot angle are written for every light type, even when the type does
                // not use them, so a restored light keeps all six values as they were.
                c.data
                    .Write(ParameterType, (int)componentObject.type)
                    .Write(ParameterRange, componentObject.range)
                    .Write(ParameterSpotAngle, componentObject.spotAngle)
                    .Write(ParameterColor, (UnityEngine.Vector4)componentObject.color)
                    .Write(ParameterIntensity, componentObject.intensity)
                    .Write(ParameterRenderMode, (int)componentObject.renderMode);
                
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

                if (c.componentTypeCode != Data.Component.TypeCode.Light) {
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
                
                var platformLight = gameObject.AddComponent<UnityEngine.Light>();

                platformLight.type = (LightType) c.data.Read(ParameterType);
                platformLight.range = c.data.Read(ParameterRange);
                platformLight.spotAngle = c.data.Read(ParameterSpotAngle);
                // The Vector4-to-Color cast reverses the write: x, y, z, w become r, g, b, a.
                platformLight.color = (Color) c.data.Read(ParameterColor);
                platformLight.intensity = c.data.Read(ParameterIntensity);
                // Settings not stored, such as shadows, keep the defaults of the newly added
                // light.
                platformLight.renderMode = (LightRenderMode) c.data.Read(ParameterRenderMode);

                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
    }
}
