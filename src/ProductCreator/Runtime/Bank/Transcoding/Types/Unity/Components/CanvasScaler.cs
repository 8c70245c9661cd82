/*
 * Converts Unity UI CanvasScaler components into bank records holding three settings and rebuilds
 * scalers from them. Each pass visits the components queued at its start once. Entries of another
 * kind, or whose game object has no id yet, are put back at the end of the queue with their
 * result. The aggregator's combined result is returned.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;
using UnityEngine.UI;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components {
    internal static class CanvasScaler {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.CanvasScaler;
        
        /// <summary>
        /// The scale mode is kept as the integer value of CanvasScaler.ScaleMode, so the two float
        /// settings and this int are the whole of what the bank knows about a scaler.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterUIScaleMode = new ParameterDescriptor<int>("ui_scale_mode");
        private static readonly ParameterDescriptor<float> ParameterScaleFactor = new ParameterDescriptor<float>("scale_factor");
        private static readonly ParameterDescriptor<float> ParameterReferencePixelsPerUnit = new ParameterDescriptor<float>("reference_pixels_per_unit");
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            // The count snapshot keeps the pass finite: each start-of-pass entry is dequeued once,
            // and entries put back are left for the next call.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; ++i) {
                var component = task.remainingComponents.Dequeue();

                if (!(component is UnityEngine.UI.CanvasScaler componentObject)) {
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

                

                var c = Data.Component.Create(gameObjectId, Data.Component.TypeCode.CanvasScaler);

                // Other scaler settings, such as the reference resolution, are not written, so
                // they are lost on the way to the bank.
                c.data
                    .Write(ParameterUIScaleMode, (int)componentObject.uiScaleMode)
                    .Write(ParameterScaleFactor, componentObject.scaleFactor)
                    .Write(ParameterReferencePixelsPerUnit, componentObject.referencePixelsPerUnit);
                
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

                if (c.componentTypeCode != Data.Component.TypeCode.CanvasScaler) {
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
                
                var platformCanvasScaler = gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();

                // The stored int is cast straight back to the enum, which reverses the cast made
                // when writing.
                platformCanvasScaler.uiScaleMode = (UnityEngine.UI.CanvasScaler.ScaleMode) c.data.Read(ParameterUIScaleMode);
                platformCanvasScaler.scaleFactor = c.data.Read(ParameterScaleFactor);
                // Settings that were not stored keep the defaults of the newly added scaler.
                platformCanvasScaler.referencePixelsPerUnit = c.data.Read(ParameterReferencePixelsPerUnit);
                

                aggregator.AddResult(TranscodeResult.Success);
            }
            return aggregator.GetAggregatedResult();
        }
    }
}
