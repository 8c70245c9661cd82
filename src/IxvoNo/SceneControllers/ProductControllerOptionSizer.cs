/*
 * Resizes a whole product along the axes flagged by ScaleByX, ScaleByY and ScaleByZ. Every change
 * goes through the ValueVecor3Size setter: SetValue parses the serialized string into it, and
 * ApplyDeltaScale adds a delta to the current size. The setter floors each component at
 * Defaults.MinProductScaleValue and stores it in that axis's stateful event. It then turns the
 * enabled axes into scale factors relative to InitialSize for ProductController.ApplyNewScale.
 */
using IxvoNo.Common;
using IxvoNo.DTS.Localization;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;
using StatefulEvent = IxvoNo.Common.StatefulEvent;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionSizer : ProductControllerOptionBase, IResizable
    {
        public LocalizationKeyKeeper NameKey;
        public Vector3 InitialSize;
        public bool ScaleByX, ScaleByY, ScaleByZ;

        public AxisUsed AxisAllowedToScale => (ScaleByX ? AxisUsed.X : AxisUsed.None)
                                              | (ScaleByY ? AxisUsed.Y : AxisUsed.None)
                                              | (ScaleByZ ? AxisUsed.Z : AxisUsed.None);

        private readonly StatefulEvent.StatefulEventInt<float> sizeX = StatefulEvent.StatefulEventInt.Create(0f);
        private readonly StatefulEvent.StatefulEventInt<float> sizeY = StatefulEvent.StatefulEventInt.Create(0f);
        private readonly StatefulEvent.StatefulEventInt<float> sizeZ = StatefulEvent.StatefulEventInt.Create(0f);

        /// <summary>
        /// Rebuilt from the three stored sizes on each read, so it reflects the latest Set calls.
        /// </summary>
        private Vector3 currentValue => new Vector3(sizeX.Value, sizeY.Value, sizeZ.Value);

        public Vector3 ValueVecor3Size
        {
            get => currentValue;
            set
            {
                // All three axes are stored, including ones not allowed to scale, so the getter
                // and GetAxisSize report the requested size even when that axis gets no scaling.
                sizeX.Set(Mathf.Max(Defaults.MinProductScaleValue, value.x));
                sizeY.Set(Mathf.Max(Defaults.MinProductScaleValue, value.y));
                sizeZ.Set(Mathf.Max(Defaults.MinProductScaleValue, value.z));

                Vector3 scale = Vector3.one;
                // Disabled axes keep factor 1. Example: InitialSize (2, 1, 1), new size (3, 5, 1)
                // and only ScaleByX gives scale (1.5, 1, 1).
                if ((AxisAllowedToScale & AxisUsed.X) != AxisUsed.None)
                    scale.x = currentValue.x / InitialSize.x;
                if ((AxisAllowedToScale & AxisUsed.Y) != AxisUsed.None)
                    scale.y = currentValue.y / InitialSize.y;
                if ((AxisAllowedToScale & AxisUsed.Z) != AxisUsed.None)
                    scale.z = currentValue.z / InitialSize.z;

                ProductController.ApplyNewScale(null, true, scale, overriddenJointPoint);
            }
        }

        protected override string GetValue()
        {
            return Serializator.Vector3ToString(ValueVecor3Size);
        }

        protected override void SetValue(string newValue)
        {
            ValueVecor3Size = Serializator.TryStringToVector3(newValue, out Vector3 newValueVec3)
                ? newValueVec3
                : InitialSize;
        }

        /// <summary>
        /// Non-null only while ApplyDeltaScale runs, so the joint point reaches ApplyNewScale for
        /// that one change.
        /// </summary>
        private Vector3? overriddenJointPoint;

        public void ApplyDeltaScale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
        {
            overriddenJointPoint = jointPoint;
            ValueVecor3Size = ValueVecor3Size + absoluteScaleDelta;
            overriddenJointPoint = null;
        }

        public bool IsAxisResizable(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return ScaleByX;
                case Axis.Y:
                    return ScaleByY;
                case Axis.Z:
                    return ScaleByZ;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the same event instances the setter updates; an unsupported axis logs an error
        /// and yields null.
        /// </summary>
        public StatefulEvent.IStatefulEvent<float> GetAxisSize(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return sizeX;
                case Axis.Y:
                    return sizeY;
                case Axis.Z:
                    return sizeZ;
                default:
                    Debug.LogErrorFormat("not supported for axis {0}", axis);
                    return null;
            }
        }
    }
}
