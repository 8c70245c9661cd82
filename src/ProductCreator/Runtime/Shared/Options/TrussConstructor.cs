/*
 * Option for a truss built from a corner element and per-axis elements. Each axis setting gives
 * its collider, a resize flag, and a minimum and maximum element count.
 */
using System;
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class TrussConstructor: ProductOptionBaseWithLocalizationKey
    {
        [Serializable]
        public class AxisSetting
        {
            public AxesMask axes;
            public BoxCollider element;
            public bool resize;
            public int minElements;
            public int maxElements;
        }

        public Vector3 defaultValue;
        public BoxCollider cornerElement;
        public AxisSetting[] axesSettings;
    }
}
