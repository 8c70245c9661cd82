/*
 * Draws a rotated rectangular decal on top of a projected artboard as a uGUI mesh. Configure
 * supplies the coordinate mapper and projection root, and SetElement supplies the decal placement.
 * On each mesh rebuild, the graphic walks the mapper's visual triangles and keeps those whose UV
 * bounds overlap the decal's UV bounding box. It converts their UV corners to artboard logical
 * coordinates, clips them against the decal rectangle in its own rotated frame, and emits the
 * clipped polygons as triangle fans. Each vertex is placed by projecting its UV through the source
 * triangle into display space, and its texture coordinate is its normalized position inside the
 * decal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS.Products;
using IxvoNo.SceneControllers;

namespace IxvoNo.uGUIForms.Controls
{
    public class ProjectedDecalGraphic : MaskableGraphic
    {
        /// <summary>
        /// Working polygon and scratch list for clipping, reused across triangles and rebuilds;
        /// ClipAgainstAxis writes into the second and copies back into the first, so the clipped
        /// result is always read from polygonBufferA.
        /// </summary>
        private readonly List<Vector2> polygonBufferA = new List<Vector2>(8);
        private readonly List<Vector2> polygonBufferB = new List<Vector2>(8);

        private ProjectedArtboardCoordinateMapper mapper;
        private Texture texture;
        private ArtboardElement element;
        /// <summary>
        /// Records whether SetElement has run; OnPopulateMesh draws nothing until it has, and
        /// SetElement only compares against the stored element once one exists.
        /// </summary>
        private bool hasElement;
        private RectTransform projectionRoot;
        /// <summary>
        /// Axis-aligned UV-space bounding box of the rotated decal, cached by SetElement and used
        /// to skip triangles that cannot touch the decal.
        /// </summary>
        private Rect elementUvBounds;

        /// <summary>
        /// Falls back to the white texture so the mesh still renders, tinted by color, when no
        /// texture has been set.
        /// </summary>
        public override Texture mainTexture => texture != null ? texture : Texture2D.whiteTexture;

        public void Configure(ProjectedArtboardCoordinateMapper mapper, RectTransform projectionRoot, Color color)
        {
            this.mapper = mapper;
            this.projectionRoot = projectionRoot;
            this.color = color;
            // The decal graphic itself never takes part in pointer raycasts.
            raycastTarget = false;
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public void SetTexture(Texture texture)
        {
            this.texture = texture;
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public void SetElement(ArtboardElement element)
        {
            // Skips the rebuild when the new element matches the stored one within the tolerances
            // of ElementApproximately, so repeated calls with an unchanged placement do no work.
            if (hasElement && ElementApproximately(this.element, element))
                return;

            this.element = element;
            hasElement = true;
            elementUvBounds = BuildElementUvBounds(element);
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            if (mapper == null || mapper.ProjectionEntry == null || projectionRoot == null)
                return;
            // Sizes at or below 0.001 are rejected here partly because GetDecalUv divides by
            // element.size.
            if (!hasElement || element.size.x <= 0.001f || element.size.y <= 0.001f)
                return;

            var triangles = mapper.VisualTriangles;
            if (triangles == null || triangles.Length == 0)
                return;

            for (var i = 0; i < triangles.Length; i++)
            {
                // Cheap bounding-box rejection before the more costly per-triangle clipping.
                if (!mapper.OverlapsVisualTriangleUvBounds(triangles[i], elementUvBounds))
                    continue;

                AddPreviewTriangle(vh, triangles[i].triangle);
            }
        }

        /// <summary>
        /// Clipping is done in artboard logical space because the decal rectangle is defined there,
        /// so the triangle's UV corners are converted first; a triangle clipped away or left with
        /// fewer than three vertices adds nothing.
        /// </summary>
        private void AddPreviewTriangle(VertexHelper vh, ArtboardProjectionData.Triangle triangle)
        {
            polygonBufferA.Clear();
            polygonBufferA.Add(UvToLogical(triangle.uv0));
            polygonBufferA.Add(UvToLogical(triangle.uv1));
            polygonBufferA.Add(UvToLogical(triangle.uv2));

            if (!ClipToDecalRect(polygonBufferA, polygonBufferB))
                return;
            if (polygonBufferA.Count < 3)
                return;

            AddPolygon(vh, polygonBufferA, triangle);
        }

        /// <summary>
        /// Maps UV 0..1 to logical coordinates centered on the artboard: with a full resolution of
        /// 2000×1000, uv (0.25, 0.5) becomes (-500, 0).
        /// </summary>
        private Vector2 UvToLogical(Vector2 uv)
        {
            Vector2 fullResolution = mapper.ArtboardSize.FullImageResolution;
            return new Vector2(
                uv.x * fullResolution.x - fullResolution.x * 0.5f,
                uv.y * fullResolution.y - fullResolution.y * 0.5f);
        }

        /// <summary>
        /// Inverse of UvToLogical, e.g. (-500, 0) at 2000×1000 gives (0.25, 0.5); the divisor is
        /// clamped to at least 1 so a zero resolution cannot divide by zero.
        /// </summary>
        private Vector2 LogicalToUv(Vector2 logical)
        {
            Vector2 fullResolution = mapper.ArtboardSize.FullImageResolution;
            return new Vector2(
                (logical.x + fullResolution.x * 0.5f) / Mathf.Max(1f, fullResolution.x),
                (logical.y + fullResolution.y * 0.5f) / Mathf.Max(1f, fullResolution.y));
        }

        /// <summary>
        /// Rotates the four rectangle corners about the element position, converts each to UV and
        /// takes their min and max; for a rotated decal the box is larger than the decal, so it
        /// only serves as a conservative overlap test.
        /// </summary>
        private Rect BuildElementUvBounds(ArtboardElement element)
        {
            Quaternion rotation = Quaternion.AngleAxis(element.rotation, Vector3.forward);
            Vector2 half = element.size * 0.5f;
            Vector2 p0 = LogicalToUv(element.position + (Vector2)(rotation * new Vector2(-half.x, -half.y)));
            Vector2 p1 = LogicalToUv(element.position + (Vector2)(rotation * new Vector2(half.x, -half.y)));
            Vector2 p2 = LogicalToUv(element.position + (Vector2)(rotation * new Vector2(half.x, half.y)));
            Vector2 p3 = LogicalToUv(element.position + (Vector2)(rotation * new Vector2(-half.x, half.y)));

            float minX = Mathf.Min(Mathf.Min(p0.x, p1.x), Mathf.Min(p2.x, p3.x));
            float maxX = Mathf.Max(Mathf.Max(p0.x, p1.x), Mathf.Max(p2.x, p3.x));
            float minY = Mathf.Min(Mathf.Min(p0.y, p1.y), Mathf.Min(p2.y, p3.y));
            float maxY = Mathf.Max(Mathf.Max(p0.y, p1.y), Mathf.Max(p2.y, p3.y));
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Tolerant comparison: rotation via Mathf.Approximately, and position and size when the
        /// squared difference is under 0.0001, i.e. they differ by less than 0.01 in length.
        /// </summary>
        private static bool ElementApproximately(ArtboardElement a, ArtboardElement b)
        {
            return a.textureId.Equals(b.textureId)
                && a.layer == b.layer
                && a.orderInLayer == b.orderInLayer
                && Mathf.Approximately(a.rotation, b.rotation)
                && (a.position - b.position).sqrMagnitude < 0.0001f
                && (a.size - b.size).sqrMagnitude < 0.0001f;
        }

        /// <summary>
        /// Sutherland–Hodgman clipping against the left, right, bottom and top edges of the decal
        /// in decal-local coordinates, stopping as soon as a pass leaves no vertices; the result
        /// stays in input.
        /// </summary>
        private bool ClipToDecalRect(List<Vector2> input, List<Vector2> scratch)
        {
            ClipAgainstAxis(input, scratch, 0, -element.size.x * 0.5f, true);
            if (input.Count == 0)
                return false;
            ClipAgainstAxis(input, scratch, 0, element.size.x * 0.5f, false);
            if (input.Count == 0)
                return false;
            ClipAgainstAxis(input, scratch, 1, -element.size.y * 0.5f, true);
            if (input.Count == 0)
                return false;
            ClipAgainstAxis(input, scratch, 1, element.size.y * 0.5f, false);
            return input.Count > 0;
        }

        /// <summary>
        /// One clipping pass against the line local[axis] = limit, with keepGreater choosing the
        /// inside side. It walks the edges starting from the last vertex and adds the crossing
        /// point whenever an edge changes side, then the current vertex if it is inside. Because
        /// the rotation to local space is linear, the same t locates the crossing on the logical
        /// points; e.g. previousLocal -3, currentLocal 1 and limit -1 give t = 0.5, the edge
        /// midpoint.
        /// </summary>
        private void ClipAgainstAxis(List<Vector2> input, List<Vector2> output, int axis, float limit, bool keepGreater)
        {
            output.Clear();
            if (input.Count == 0)
                return;

            Vector2 previous = input[input.Count - 1];
            float previousLocal = GetDecalLocal(previous)[axis];
            bool previousInside = keepGreater ? previousLocal >= limit : previousLocal <= limit;

            for (var i = 0; i < input.Count; i++)
            {
                Vector2 current = input[i];
                float currentLocal = GetDecalLocal(current)[axis];
                bool currentInside = keepGreater ? currentLocal >= limit : currentLocal <= limit;
                if (currentInside != previousInside)
                {
                    float denominator = currentLocal - previousLocal;
                    // A near-zero denominator falls back to the previous vertex, and t is clamped
                    // so the point stays on the edge.
                    float t = Mathf.Abs(denominator) < 0.000001f ? 0f : (limit - previousLocal) / denominator;
                    output.Add(Vector2.Lerp(previous, current, Mathf.Clamp01(t)));
                }

                if (currentInside)
                    output.Add(current);

                previous = current;
                previousLocal = currentLocal;
                previousInside = currentInside;
            }

            // Copies the result back so callers always read the clipped polygon from input,
            // leaving output as scratch only.
            input.Clear();
            input.AddRange(output);
        }

        /// <summary>
        /// A triangle clipped by half-planes stays convex, so a fan from the first vertex covers
        /// it: n vertices give n−2 triangles. Each vertex is placed by projecting its UV through
        /// the source triangle, falling back to the mapper's direct logical-to-display mapping when
        /// that projection fails.
        /// </summary>
        private void AddPolygon(VertexHelper vh, List<Vector2> polygon, ArtboardProjectionData.Triangle triangle)
        {
            int baseIndex = vh.currentVertCount;
            Rect rect = rectTransform.rect;
            for (var i = 0; i < polygon.Count; i++)
            {
                Vector2 logical = polygon[i];
                Vector2 uv = LogicalToUv(logical);
                if (!mapper.TryProjectTriangleUvToDisplayLocal(triangle, uv, out Vector2 displayLocal))
                    displayLocal = mapper.LogicalToDisplayLocal(logical);
                Vector2 displaySpaceLocal = TransformDisplayLocalToGraphicLocal(displayLocal, rect);
                vh.AddVert(displaySpaceLocal, color, GetDecalUv(logical));
            }

            for (var i = 1; i < polygon.Count - 1; i++)
                vh.AddTriangle(baseIndex, baseIndex + i, baseIndex + i + 1);
        }

        /// <summary>
        /// Goes through world space to move a point from the projection root's local space into
        /// this graphic's local space, then expresses it relative to the rect center.
        /// </summary>
        private Vector2 TransformDisplayLocalToGraphicLocal(Vector2 displayLocal, Rect rect)
        {
            Vector3 worldPoint = projectionRoot.TransformPoint(displayLocal);
            Vector3 uiLocal = rectTransform.InverseTransformPoint(worldPoint);
            return (Vector2)uiLocal - rect.center;
        }

        /// <summary>
        /// Normalizes the decal-local position to 0..1 across the decal: local (-size.x/2,
        /// size.y/2) gets UV (0, 1), and the center gets (0.5, 0.5).
        /// </summary>
        private Vector2 GetDecalUv(Vector2 logical)
        {
            Vector2 local = GetDecalLocal(logical);
            return new Vector2(
                local.x / element.size.x + 0.5f,
                local.y / element.size.y + 0.5f);
        }

        /// <summary>
        /// Removes the decal's position and rotation, so the decal becomes an axis-aligned
        /// rectangle centered at the origin spanning ±size/2.
        /// </summary>
        private Vector2 GetDecalLocal(Vector2 logical)
        {
            return Quaternion.AngleAxis(-element.rotation, Vector3.forward) * (logical - element.position);
        }
    }
}
