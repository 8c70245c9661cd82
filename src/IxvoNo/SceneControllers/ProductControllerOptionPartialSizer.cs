/*
 * Resizes a product along its enabled axes by scaling one target transform. Optional dependencies
 * clamp one axis once another axis passes a threshold, and excluded child transforms are
 * counter-scaled. Every change goes through the ValueVecor3Size setter: SetValue parses the
 * serialized option string into it, and ApplyDeltaScale adds a delta to the current size and sets
 * it again. The setter clamps the values, stores them per axis in the stateful events that
 * GetAxisSize hands out, and turns them into scale factors relative to InitialSize. Each axis has
 * an internal offset that is added when storing and subtracted when reading.
 */
using IxvoNo.Common;
using IxvoNo.DTS.Localization;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;
using StatefulEvent = IxvoNo.Common.StatefulEvent;
using UnityExtensions.Extensions;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionPartialSizer : ProductControllerOptionBase, IResizable
    {
        public LocalizationKeyKeeper NameKey;
        public Vector3 InitialSize;

        public AxisSettings AxisXSettings;
        public AxisSettings AxisYSettings;
        public AxisSettings AxisZSettings;

        /// <summary>
        /// Applied in array order inside the setter, so a later dependency sees a dependent value
        /// that an earlier one already clamped.
        /// </summary>
        public AxisDependency[] AxisDependencies;

        public Transform TransformToScale;
        
        /// <summary>
        /// Child transforms whose scale is undone on the axes not named in their filter; an entry
        /// with no transform is skipped.
        /// </summary>
        public Exclusion[] Exclusions;

        /// <summary>
        /// Flags of the axes whose settings have Scale on; e.g. only X and Z enabled gives
        /// AxisUsed.X | AxisUsed.Z.
        /// </summary>
        public AxisUsed AxisAllowedToScale => (AxisXSettings.Scale ? AxisUsed.X : AxisUsed.None)
                                              | (AxisYSettings.Scale ? AxisUsed.Y : AxisUsed.None)
                                              | (AxisZSettings.Scale ? AxisUsed.Z : AxisUsed.None);

        [System.Serializable]
        public class Exclusion
        {
            public Transform exclusionTransform;
            public AxisUsed axisApplyFilter;
        }

        [System.Serializable]
        public struct AxisDependency
        {
            public AxisUsed sourceAxis;
            public float sourceAxisMin;
            
            public AxisUsed dependentAxis;
            public float dependentAxisMin;
            public float dependentAxisMax;
        }
        
        [System.Serializable]
        public struct AxisSettings
        {
            public bool Scale;
            public bool Max;
            public float MaxLimit;
            public bool Min;
            public float MinLimit;

            /// <summary>
            /// Added to the value before storing and subtracted in the getter; with an offset of
            /// 0.1, setting 1.0 stores 1.1 and reading returns 1.0.
            /// </summary>
            public float InternalValueOffset;
        }

        /// <summary>
        /// Hold the stored per-axis sizes with offsets included; GetAxisSize returns these same
        /// instances, so observers see each Set made by the setter.
        /// </summary>
        private readonly StatefulEvent.StatefulEventInt<float> sizeX = StatefulEvent.StatefulEventInt.Create(0f);
        private readonly StatefulEvent.StatefulEventInt<float> sizeY = StatefulEvent.StatefulEventInt.Create(0f);
        private readonly StatefulEvent.StatefulEventInt<float> sizeZ = StatefulEvent.StatefulEventInt.Create(0f);

        public Vector3 ValueVecor3Size
        {
            get => new Vector3(sizeX.Value - AxisXSettings.InternalValueOffset,
                    sizeY.Value - AxisYSettings.InternalValueOffset,
                    sizeZ.Value - AxisZSettings.InternalValueOffset);
            set
            {
                // apply axis dependencies
                if (AxisDependencies != null)
                {
                    foreach (AxisDependency dependency in AxisDependencies)
                    {
                        // Checks use the incoming values, before offsets are added. Example:
                        // source Y is 1.5 with sourceAxisMin 1.0, so a dependent X of 3 is clamped
                        // into [0.5, 2] and becomes 2; at Y 1.0 or less nothing changes.
                        if (value.GetAxisValue(dependency.sourceAxis) > dependency.sourceAxisMin)
                        {
                            float newValue = value.GetAxisValue(dependency.dependentAxis);
                            newValue = Mathf.Clamp(newValue, dependency.dependentAxisMin, dependency.dependentAxisMax);

                            value = value.ChangeAxisValue(dependency.dependentAxis, newValue);
                        }
                    }
                }

                // restrict non-resizable axises
                sizeX.Set(ApplySize(AxisXSettings, value.x + AxisXSettings.InternalValueOffset,
                    InitialSize.x));
                sizeY.Set(ApplySize(AxisYSettings, value.y + AxisYSettings.InternalValueOffset,
                    InitialSize.y));
                sizeZ.Set(ApplySize(AxisZSettings, value.z + AxisZSettings.InternalValueOffset,
                    InitialSize.z));

                // apply new size
                Vector3 scale = Vector3.one;
                // The factor is stored size over InitialSize, so an axis with Scale off, which
                // stores InitialSize, gets 1; e.g. stored X 3 with InitialSize.x 2 gives 1.5.
                scale.x = sizeX.Value / InitialSize.x;
                scale.y = sizeY.Value / InitialSize.y;
                scale.z = sizeZ.Value / InitialSize.z;
                // overriddenJointPoint is non-null only while ApplyDeltaScale runs.
                ProductController.ApplyNewScale(TransformToScale, true, scale, overriddenJointPoint);

                // apply exclusions
                if (Exclusions != null)
                {
                    for (int i = 0; i < Exclusions.Length; i++)
                    {
                        Exclusion exclusion = Exclusions[i];
                        if (exclusion.exclusionTransform)
                        {
                            Vector3 exclusionScale = Vector3.one;
                            // An axis missing from the filter gets the reciprocal of the factor
                            // applied to TransformToScale, e.g. 1 / 1.5 ≈ 0.667; axes in the
                            // filter keep 1.
                            if ((exclusion.axisApplyFilter & AxisUsed.X) == AxisUsed.None)
                            {
                                exclusionScale.x = 1f / scale.x;
                            }
            
                            if ((exclusion.axisApplyFilter & AxisUsed.Y) == AxisUsed.None)
                            {
                                exclusionScale.y = 1f / scale.y;
                            }
            
                            if ((exclusion.axisApplyFilter & AxisUsed.Z) == AxisUsed.None)
                            {
                                exclusionScale.z = 1f / scale.z;
                            }
                            ProductController.ApplyNewScale(exclusion.exclusionTransform, false, exclusionScale);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An enabled axis is clamped to MaxLimit, then raised to MinLimit, then to
        /// Defaults.MinProductScaleValue, so the later floors win if they conflict with MaxLimit;
        /// e.g. MaxLimit 2 and input 2.5 give 2. A disabled axis ignores the input and returns
        /// initialValue.
        /// </summary>
        private float ApplySize(AxisSettings settings, float newValue, float initialValue)
        {
            if (settings.Scale)
            {
                if (settings.Max) newValue = Mathf.Min(settings.MaxLimit, newValue);
                if (settings.Min) newValue = Mathf.Max(settings.MinLimit, newValue);

                newValue = Mathf.Max(Defaults.MinProductScaleValue, newValue);
                return newValue;
            }

            return initialValue;
        }

        protected override string GetValue()
        {
            return Serializator.Vector3ToString(ValueVecor3Size);
        }

        protected override void SetValue(string newValue)
        {
            // Unparsable text falls back to InitialSize, which then goes through the same
            // dependencies and clamping as any other value.
            ValueVecor3Size = Serializator.TryStringToVector3(newValue, out Vector3 newValueVec3)
                ? newValueVec3
                : InitialSize;
        }

        /// <summary>
        /// Set only for the duration of one ApplyDeltaScale call, so the setter passes it to
        /// ApplyNewScale for that change alone.
        /// </summary>
        private Vector3? overriddenJointPoint;

        public void ApplyDeltaScale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
        {
            overriddenJointPoint = jointPoint;
            // The delta is added to the getter value, which has offsets removed, and the setter
            // adds them back; e.g. size 1.0 plus delta 0.2 stores 1.2 plus the offset.
            ValueVecor3Size = ValueVecor3Size + absoluteScaleDelta;
            overriddenJointPoint = null;
        }

        public bool IsAxisResizable(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return AxisXSettings.Scale;
                case Axis.Y:
                    return AxisYSettings.Scale;
                case Axis.Z:
                    return AxisZSettings.Scale;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An unsupported axis logs an error and yields null.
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
