/*
 * Maps points between artboard logical coordinates, the local space of a UI RectTransform, and
 * screen space, using a flat scale and offset with no projection. Logical to display is (point -
 * positionOffset) * uiScale, and display to logical is its inverse. Screen conversions go through
 * the projection root's local space with Unity's RectTransformUtility. Both bounds are computed
 * once in the constructor from the artboard size and never change afterwards.
 */
using IxvoNo.DTS;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
    public sealed class RectangularArtboardCoordinateMapper : IArtboardCoordinateMapper
    {
        private readonly RectTransform projectionRoot;
        private readonly ArtboardSize artboardSize;
        private readonly float uiScale;
        private readonly Vector2 positionOffset;

        private readonly Rect displayBounds;
        private readonly Rect logicalViewBounds;

        /// <summary>
        /// This mapper has no projection, so it reports false here and supplies no projection
        /// entry.
        /// </summary>
        public bool IsProjected => false;

        public RectTransform ProjectionRoot => projectionRoot;

        public ArtboardSize ArtboardSize => artboardSize;

        public Rect DisplayBounds => displayBounds;

        public Rect LogicalViewBounds => logicalViewBounds;

        public ArtboardProjectionData.Entry ProjectionEntry => null;

        public RectangularArtboardCoordinateMapper(
            RectTransform projectionRoot,
            ArtboardSize artboardSize,
            float uiScale,
            Vector2 positionOffset)
        {
            this.projectionRoot = projectionRoot;
            this.artboardSize = artboardSize;
            this.uiScale = uiScale;
            this.positionOffset = positionOffset;

            Vector2 fullDisplaySize =
                (Vector2)artboardSize.ViewableArea.size;

            // The display rect is centred on the local origin, with the viewable area's size times
            // the scale; a 200x100 area at scale 0.5 spans (-50,-25) to (50,25).
            displayBounds =
                new Rect(
                    -fullDisplaySize * uiScale * 0.5f,
                    fullDisplaySize * uiScale);

            logicalViewBounds = BuildLogicalViewBounds(artboardSize);
        }

        public Vector2 LogicalToDisplayLocal(Vector2 logicalPoint)
        {
            // With offset (10,0) and scale 2, logical (15,4) becomes display (10,8).
            return (logicalPoint - positionOffset) * uiScale;
        }

        public Vector2 DisplayLocalToLogical(Vector2 displayLocalPoint)
        {
            // This is the exact inverse of LogicalToDisplayLocal: (10,8) / 2 + (10,0) gives back
            // (15,4). It needs a non-zero uiScale.
            return displayLocalPoint / uiScale + positionOffset;
        }

        public Vector2 ScreenToLogical(Vector2 screenPoint, Camera eventCamera)
        {
            // The screen point is turned into the root's local space through the event camera, and
            // then the scale and offset are undone.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                projectionRoot,
                screenPoint,
                eventCamera,
                out Vector2 displayLocalPoint);

            return DisplayLocalToLogical(displayLocalPoint);
        }

        /// <summary>
        /// With no projection, interaction points and plain logical points are the same.
        /// </summary>
        public Vector2 ScreenToInteractionLogical(Vector2 screenPoint, Camera eventCamera)
        {
            return ScreenToLogical(screenPoint, eventCamera);
        }

        public Vector2 LogicalToScreen(Vector2 logicalPoint, Camera eventCamera)
        {
            // This mirrors ScreenToLogical: local position, then world position via the root's
            // transform, then screen position.
            Vector2 displayLocalPoint = LogicalToDisplayLocal(logicalPoint);

            Vector3 worldPoint =
                projectionRoot.TransformPoint(displayLocalPoint);

            return RectTransformUtility.WorldToScreenPoint(
                eventCamera,
                worldPoint);
        }

        public bool ContainsLogical(Vector2 logicalPoint)
        {
            // The edges are inclusive, so a point lying exactly on the bounds counts as inside.
            return logicalPoint.x >= logicalViewBounds.xMin && logicalPoint.x <= logicalViewBounds.xMax
                && logicalPoint.y >= logicalViewBounds.yMin && logicalPoint.y <= logicalViewBounds.yMax;
        }

        /// <summary>
        /// The viewable area is expressed relative to the centre of the full image. With a 1000x800
        /// image and a viewable area from (100,100) to (900,700), the bounds are (-400,-300) to
        /// (400,300).
        /// </summary>
        private static Rect BuildLogicalViewBounds(ArtboardSize artboardSize)
        {
            Vector2 imageCenter =
                (Vector2)artboardSize.FullImageResolution * 0.5f;

            Vector2 min =
                (Vector2)artboardSize.ViewableArea.min - imageCenter;

            Vector2 max =
                (Vector2)artboardSize.ViewableArea.max - imageCenter;

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
