/*
 * Option defaults for clipping an object onto a target: enabled and auto-face flags, an attach
 * distance, a 0–1 clip position, a manual yaw offset, and clip point and face transforms.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class ClipOn : ProductOptionBaseWithLocalizationKey
    {
        public bool defaultEnabled = true;
        public bool defaultAutoFace = true;
        public float maxAttachDistance = 0.45f;
        public string autoFaceLocalizationKey = "Auto Face Wall";
        public string clipPositionLocalizationKey = "Clip Position";

        [Range(0f, 1f)]
        public float defaultClipPosition;
        public float defaultManualYawOffset;

        public Transform clipPoint;
        public Transform clipFace;
    }
}
