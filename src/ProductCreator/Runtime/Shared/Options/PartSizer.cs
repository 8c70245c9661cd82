/*
 * Option for resizing a transform along its axes. It holds a default size, per-axis limits that
 * each sit behind their own flag, dependencies that tie a dependent axis range to a source axis
 * minimum, and transforms excluded by axis mask.
 */
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class PartSizer : ProductOptionBaseWithLocalizationKey
    {
        [System.Serializable]
        public class Exclusion
        {
            public Transform transform;

            public AxesMask applyFilter;
        }

        [System.Serializable]
        public class AxisSetting
        {
            public AxesMask axes;
            public bool hasMaxLimit;
            public float maxLimit;
            public bool hasMinLimit;
            public float minLimit;
            public float internalValueOffset;
        }

        [System.Serializable]
        public class AxisDependency
        {
            public AxesMask sourceAxis;
            public float sourceAxisMin;
            public AxesMask dependentAxis;
            public float dependentAxisMin;
            public float dependentAxisMax;
        }

        public Transform transformToScale;

        /// <summary>
        /// One default size per axis, in X, Y and Z order.
        /// </summary>
        public Vector3 defaultValue;
        public AxisSetting[] axesSettings;
        public AxisDependency[] axesDependencies;
        public Exclusion[] exclusions;
    }
}
