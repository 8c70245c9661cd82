/*
 * Limits pointer hits on a decal to points inside both its rotated rectangle and the mapper's
 * projected area. When no mapper or decal is configured, or the mapper is not projected, every
 * location passes.
 */
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
    public class ProjectedDecalRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        private IArtboardCoordinateMapper mapper;
        private Decal decal;

        public void Configure(IArtboardCoordinateMapper mapper, Decal decal)
        {
            this.mapper = mapper;
            this.decal = decal;
        }

        /// <summary>
        /// The screen point is mapped to logical space, moved into the decal's unrotated local
        /// frame and tested against ±size/2; a decal with a size at or below 0.001 on either axis
        /// never accepts hits.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (mapper == null || decal == null || !mapper.IsProjected)
                return true;

            Vector2 logical = mapper.ScreenToLogical(sp, eventCamera);
            var element = decal.BaseImageElement;
            if (element.size.x <= 0.001f || element.size.y <= 0.001f)
                return false;

            Vector2 local = Quaternion.AngleAxis(-element.rotation, Vector3.forward)
                * (logical - element.position);
            bool inside = Mathf.Abs(local.x) <= element.size.x * 0.5f
                && Mathf.Abs(local.y) <= element.size.y * 0.5f;

            return inside && mapper.ContainsLogical(logical);
        }
    }
}
