/*
 * Option data for building a panel: box colliders for the junction, full-height and half-height
 * elements, and a collider and transforms that follow the panel's size. It also holds curved and
 * straight geometry settings, mesh baker groups with UV and mirror choices, and per-axis size
 * settings. Only serialized settings live here.
 */
using System;
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class PanelConstructor : ProductOptionBase
    {
        [Serializable]
        public enum MirrorXMode : byte
        {
            Legacy = 1,
            Normal = 2,
            Mirror = 3,
        }

        [Serializable]
        public class MeshBakerSetup
        {
            public GameObject rootGameObject;
            public GameObject[] clients;

            public bool recalculateUvX;
            public bool recalculateUvY;
            public MirrorXMode mirrorXMode;
        }

        [Serializable]
        public class AxisSetting
        {
            /// <summary>
            /// AxesMask is a flags type, so one setting can cover several axes.
            /// </summary>
            public AxesMask axes;
            public float defaultSize;
            public float maxSize;
            public string localizationKey;
        }

        public bool isCurved;
        public BoxCollider junctionElement;
        public BoxCollider fullHeightElement;
        public BoxCollider halfHeightElement;
        public BoxCollider productColliderToAdjustWithSize;
        public float verticalPivotOffset;
        public float nonCurvedColliderZSize;
        public float curvedRadius;
        public Transform[] transformsToScaleWithSize;
        public MeshBakerSetup[] meshBakers;
        public bool generateSnappingJoints;
        public AxisSetting[] axesSettings;
    }
}
