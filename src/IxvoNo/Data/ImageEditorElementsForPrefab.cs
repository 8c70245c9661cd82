/*
 * Holds one image editor element's texture, rotation, anchored position and size delta as fields
 * serialized on a prefab.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Data {
    [Serializable]
    public class ImageEditorElementForPrefab {
        [SerializeField]
        public Texture2D Texture;
        [SerializeField]
        public float RotationAngle;
        [SerializeField]
        public Vector2 AnchoredPosition;
        [SerializeField]
        public Vector2 SizeDelta;
    }
}
