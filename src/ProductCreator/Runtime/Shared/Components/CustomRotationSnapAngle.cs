/*
 * Per-object integer snap angle, which stays at DEFAULT_SNAP_ANGLE (1) unless changed.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Components
{
    public class CustomRotationSnapAngle : MonoBehaviour
    {
        public const int DEFAULT_SNAP_ANGLE = 1;
        public int snapAngle = DEFAULT_SNAP_ANGLE;
    }
}
