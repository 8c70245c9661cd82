/*
 * Converts RectTransform components, which carry both the hierarchy and the UI layout, between
 * Unity and bank records. ProductToBank stores the owning game object id, a newly generated
 * transform id, the parent's transform id, the local position, rotation as Euler angles, scale,
 * and the anchor, pivot and size values. BankToProduct rebuilds the component, parents it and
 * registers its transform id. A child needs its parent's transform id in both directions, so a
 * child met before its parent is requeued, and repeated passes over the queue resolve the
 * hierarchy from the top down.
 */
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;
using UnityEngine.UI;

using UnityObject = UnityEngine.Object;
using UnityQuaternion = UnityEngine.Quaternion;
using UnityVector3 = UnityEngine.Vector3;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static class RectTransform
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.RectTransform;

        /// <summary>
        /// This component's own transform id. It is generated on the way in and registered under
        /// the same number on the way back, so children can find it as their parent.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterTransformId = new("transform_id");
        private static readonly ParameterDescriptor<int> ParameterParentTransformId = new("parent_transform_id");
        private static readonly ParameterDescriptor<UnityVector3> ParameterLocalPosition = new("local_position");
        /// <summary>
        /// Rotation is kept as Euler angles in degrees, not as a quaternion; BankToProduct turns it
        /// back with Quaternion.Euler.
        /// </summary>
        private static readonly ParameterDescriptor<UnityVector3> ParameterLocalRotation = new("local_rotation");
        private static readonly ParameterDescriptor<UnityVector3> ParameterLocalScale = new("local_scale");
        private static readonly ParameterDescriptor<Vector2> ParameterAnchorMin = new("anchor_min");
        private static readonly ParameterDescriptor<Vector2> ParameterAnchorMax = new("anchor_max");
        private static readonly ParameterDescriptor<Vector2> ParameterAnchoredPosition = new("anchored_position");
        private static readonly ParameterDescriptor<Vector2> ParameterSizeDelta = new("size_delta");
        private static readonly ParameterDescriptor<Vector2> ParameterPivot = new("pivot");

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            TranscodeResultAggregator results = new();

            // Each component present at entry is visited once, and requeued ones wait for the next
            // call.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var genericComponent = task.remainingComponents.Dequeue();

                if (genericComponent is not UnityEngine.RectTransform unityRectTransform)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result = task.idGenerators.gameObjects.TryGetByUnityObject(unityRectTransform.gameObject,
                    out int objectId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                // The parent must already have a transform id; a child processed before its parent
                // fails here, is requeued and waits for a later pass.
                result = task.idGenerators.transforms.TryGetByUnityObject(unityRectTransform.parent,
                    out int parentTransformId);

                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(genericComponent);
                    results.AddResult(result);
                    continue;
                }

                // The id is generated only after both lookups succeed, so a requeued component is
                // not given an id until it is actually written.
                task.idGenerators.transforms.GenerateIdAndAdd(unityRectTransform, out int transformId);

                Data.Component component = Data.Component.Create(objectId, MyTypeCode);
                component.data
                    .Write(ParameterTransformId, transformId)
                    .Write(ParameterParentTransformId, parentTransformId)
                    .Write(ParameterLocalPosition, unityRectTransform.localPosition)
                    .Write(ParameterLocalRotation, unityRectTransform.localRotation.eulerAngles)
                    .Write(ParameterLocalScale, unityRectTransform.localScale)
                    .Write(ParameterAnchorMin, unityRectTransform.anchorMin)
                    .Write(ParameterAnchorMax, unityRectTransform.anchorMax)
                    .Write(ParameterAnchoredPosition, unityRectTransform.anchoredPosition)
                    .Write(ParameterSizeDelta, unityRectTransform.sizeDelta)
                    .Write(ParameterPivot, unityRectTransform.pivot);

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

                // The parent is looked up by the id stored in the record; until that parent's
                // record has been rebuilt and registered, this record is requeued.
                result = task.idGenerators.transforms.TryGetById(component.data.Read(ParameterParentTransformId),
                    out UnityEngine.Transform parentTransform);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                // In Unity, adding a RectTransform replaces the game object's existing Transform,
                // so the values below go onto the object's only transform.
                var unityRectTransform = gameObject.AddComponent<UnityEngine.RectTransform>();
                
                // Set transform
                unityRectTransform.localPosition = component.data.Read(ParameterLocalPosition);
                unityRectTransform.localRotation = UnityQuaternion.Euler(component.data.Read(ParameterLocalRotation));
                unityRectTransform.localScale = component.data.Read(ParameterLocalScale);
                // Passing false keeps the local position, rotation and scale just set as values
                // relative to the new parent, instead of keeping the world placement. A null
                // parent from the lookup puts the object under task.productRootParent.
                unityRectTransform.SetParent(parentTransform != null ? parentTransform : task.productRootParent, false);
                
                // Set rect transform
                unityRectTransform.anchorMin = component.data.Read(ParameterAnchorMin);
                unityRectTransform.anchorMax = component.data.Read(ParameterAnchorMax);
                unityRectTransform.anchoredPosition = component.data.Read(ParameterAnchoredPosition);
                unityRectTransform.sizeDelta = component.data.Read(ParameterSizeDelta);
                unityRectTransform.pivot = component.data.Read(ParameterPivot);

                // Registration comes last, after the transform is fully set, so it can serve as a
                // parent for records handled later in this pass or in following ones.
                task.idGenerators.transforms.Add(component.data.Read(ParameterTransformId), unityRectTransform);

                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
