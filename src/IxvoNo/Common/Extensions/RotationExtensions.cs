using UnityEngine;

namespace IxvoNo.Common.Extensions
{
    /// <summary>A product's rotation as one angle: degrees around the vertical (Y) axis.</summary>
    public static class RotationExtensions
    {
        /// <summary>
        /// The Euler decomposition returns 0..360 and drops X and Z tilt. For example, a rotation
        /// made from -90 comes back as 270.
        /// </summary>
        public static float ToYRotation(this Quaternion rotation) => rotation.eulerAngles.y;

        public static Quaternion FromYRotation(this float rotationAroundY) => Quaternion.Euler(0.0f, rotationAroundY, 0.0f);
    }
}
