/*
 * Draws an outline of an artboard's projected area as a UI mesh of thin quads. Configure stores
 * the projection mapper, an optional guide mapper and an optional projection root, then marks the
 * vertices dirty so OnPopulateMesh rebuilds the mesh. Outline points start as UV coordinates and
 * are mapped to display-local positions. They are then moved into this graphic's space, relative
 * to its rect center.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    public class ProjectedArtboardGraphic : MaskableGraphic {
        private ProjectedArtboardCoordinateMapper mapper;
        private IArtboardCoordinateMapper guideMapper;
        private RectTransform projectionRoot;
        private Color outlineColor = new Color(1f, 0.48f, 0.16f, 1f);
        private float outlineThickness = 1.5f;

        public void Configure(ProjectedArtboardCoordinateMapper mapper,
                              IArtboardCoordinateMapper guideMapper,
                              RectTransform projectionRoot,
                              Color fillColor) {
            this.mapper = mapper;
            this.guideMapper = guideMapper;
            this.projectionRoot = projectionRoot;
            // Raycasts are turned off so the outline does not block input to elements beneath it.
            raycastTarget = false;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();

            if (mapper == null || mapper.ProjectionEntry == null) {
                return;
            }

            Rect rect = rectTransform.rect;
            ProjectedArtboardCoordinateMapper.BoundarySegment[] segments =
                mapper.GuideUvBoundarySegments;

            // Boundary segments, when present, take priority and the rectangle is skipped.
            if (segments != null && segments.Length > 0) {
                for (int i = 0; i < segments.Length; i++) {
                    Vector2 from = ToGraphicLocal(UvToGuideDisplayLocal(segments[i].a), rect);
                    Vector2 to = ToGraphicLocal(UvToGuideDisplayLocal(segments[i].b), rect);
                    AddLine(vh, from, to);
                }
                return;
            }

            // Otherwise the four corners of the visual UV rect are joined in order: bottom-left,
            // bottom-right, top-right, top-left.
            Rect uvRect = mapper.VisualUvRect;
            Vector2 bl = ToGraphicLocal(UvToGuideDisplayLocal(new Vector2(uvRect.xMin, uvRect.yMin)), rect);
            Vector2 br = ToGraphicLocal(UvToGuideDisplayLocal(new Vector2(uvRect.xMax, uvRect.yMin)), rect);
            Vector2 tr = ToGraphicLocal(UvToGuideDisplayLocal(new Vector2(uvRect.xMax, uvRect.yMax)), rect);
            Vector2 tl = ToGraphicLocal(UvToGuideDisplayLocal(new Vector2(uvRect.xMin, uvRect.yMax)), rect);

            AddLine(vh, bl, br);
            AddLine(vh, br, tr);
            AddLine(vh, tr, tl);
            AddLine(vh, tl, bl);
        }

        private void AddLine(VertexHelper vh, Vector2 a, Vector2 b) {
            Vector2 dir = b - a;
            // Segments shorter than 0.001 units are skipped, because their direction cannot be
            // normalized.
            if (dir.sqrMagnitude < 0.000001f) {
                return;
            }

            // Half-thickness offset perpendicular to the line. For a=(0,0) and b=(10,0), the
            // normal is (0,0.75) and the corners are (0,-0.75), (0,0.75), (10,0.75) and
            // (10,-0.75), joined by two triangles.
            Vector2 normal = new Vector2(-dir.y, dir.x).normalized * outlineThickness * 0.5f;
            int index = vh.currentVertCount;

            vh.AddVert(a - normal, outlineColor, Vector2.zero);
            vh.AddVert(a + normal, outlineColor, Vector2.zero);
            vh.AddVert(b + normal, outlineColor, Vector2.zero);
            vh.AddVert(b - normal, outlineColor, Vector2.zero);

            vh.AddTriangle(index + 0, index + 1, index + 2);
            vh.AddTriangle(index + 0, index + 2, index + 3);
        }

        private Vector2 UvToGuideDisplayLocal(Vector2 uv) {
            if (guideMapper == null) {
                return mapper.ProjectUvToDisplayLocal(uv, true);
            }

            // UV 0..1 becomes coordinates centered on the full image; a 1000x500 image maps uv
            // (0.25,1) to (-250,250).
            Vector2 full = (Vector2)guideMapper.ArtboardSize.FullImageResolution;
            Vector2 logical = new Vector2(
                (uv.x * full.x) - (full.x * 0.5f),
                (uv.y * full.y) - (full.y * 0.5f));
            return guideMapper.LogicalToDisplayLocal(logical);
        }

        private Vector2 ToGraphicLocal(Vector2 displayLocal, Rect rect) {
            // Without a projection root, the display point is taken as already in this graphic's
            // space.
            if (projectionRoot == null) {
                return displayLocal - rect.center;
            }

            Vector3 world = projectionRoot.TransformPoint(displayLocal);
            Vector2 selfLocal = (Vector2)rectTransform.InverseTransformPoint(world);
            return selfLocal - rect.center;
        }
    }
}
