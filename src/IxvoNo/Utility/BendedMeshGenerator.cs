/*
 * Builds and updates procedural geometry for a curved strip: a two-sided wall, or a pair of tubes
 * running along its top and bottom edges, plus placement of edge and strip-element transforms
 * along the same curve. Every public entry point first gets an optional arc radius from
 * CalcCurveRadius. It then samples positions through GetPosition and orientations through
 * GetRotation at offsets from -0.5 to 0.5 along the strip, with 0 at the centre. Mesh generation
 * reuses the filter's existing arrays where it can and resizes them to the segment count. It
 * rebuilds submeshes and recalculates normals each time.
 */
using IxvoNo.Data;
using System;
using UnityEngine;

namespace IxvoNo.Utility
{
    public static class BendedMeshGenerator
    {
        /// <summary>
        /// Selects how the two halves of the strip bend. UShape turns both halves the same way
        /// around the centre, giving one arc. SShape mirrors the left half through the origin, so
        /// the halves curve in opposite directions.
        /// </summary>
        public enum BendMode : byte
        {
            UShape,
            SShape,
        }

        /// <summary>
        /// In Unity, reading MeshFilter.mesh gives the filter its own mesh instance, so
        /// regeneration does not alter a mesh shared with other filters. A new Mesh is created only
        /// when the filter has none. The result is assigned back so the filter shows a mesh created
        /// here.
        /// </summary>
        public static void UpdateBendedMesh(BendMode mode, MeshFilter meshFilterComponent, float height1, float height2, float length, float curveDegrees)
        {
            Mesh sharedMesh = meshFilterComponent.mesh;

            if (!sharedMesh)
            {
                sharedMesh = new Mesh();
            }

            sharedMesh.name = "Bended procedural mesh";

            GenerateBendedMesh(mode, ref sharedMesh, height1, height2, length, curveDegrees);

            meshFilterComponent.mesh = sharedMesh;
        }

        /// <summary>
        /// Rebuilds the top and bottom tube meshes together in one GenerateTubeMesh call, because
        /// both tubes come from the same axis samples. Each filter gets its own mesh object; a new
        /// one is created for a filter that has none.
        /// </summary>
        public static void UpdateTubesMesh(BendMode mode, MeshFilter meshFilterComponentBottom,
            MeshFilter meshFilterComponentTop, float height1, float height2, float length, float curveDegrees,
            float tubeRadius)
        {
            Mesh sharedMeshBottom = meshFilterComponentBottom.mesh;
            Mesh sharedMeshTop = meshFilterComponentTop.mesh;

            if (!sharedMeshBottom)
            {
                sharedMeshBottom = new Mesh();
            }

            if (!sharedMeshTop)
            {
                sharedMeshTop = new Mesh();
            }

            sharedMeshBottom.name = "Procedural tube bottom mesh";
            sharedMeshTop.name = "procedural tube top mesh";

            GenerateTubeMesh(mode, ref sharedMeshBottom, ref sharedMeshTop, height1, height2, length, curveDegrees,
                tubeRadius);

            meshFilterComponentBottom.mesh = sharedMeshBottom;
            meshFilterComponentTop.mesh = sharedMeshTop;
        }

        /// <summary>
        /// Puts the optional left and right edge transforms at the two ends of the curve (offsets
        /// -0.5 and 0.5), turned to the curve direction there. A null transform is skipped.
        /// </summary>
        public static void SetEdgesTransform(BendMode mode, float meshLength, float curveDegrees, Transform leftEdge,
            Transform rightEdge)
        {
            // Null means the strip is straight.
            float? curveRadius = CalcCurveRadius(meshLength, curveDegrees);

            if (leftEdge)
            {
                leftEdge.localPosition = GetPosition(mode, meshLength, curveDegrees, curveRadius, -0.5f);
                leftEdge.localRotation = GetRotation(mode, curveDegrees, -0.5f);
            }

            if (rightEdge)
            {
                rightEdge.localPosition = GetPosition(mode, meshLength, curveDegrees, curveRadius, 0.5f);
                rightEdge.localRotation = GetRotation(mode, curveDegrees, 0.5f);
            }
        }

        /// <summary>
        /// Splits the curve into transforms.Length equal pieces. It places one element at the
        /// middle of each piece, lifted by stripElementHeight and pushed back by
        /// stripElementDeepOffset along each sample's rotated back axis. Each element is turned to
        /// lie along its piece.
        /// </summary>
        public static void SetStripElements(BendMode mode, float meshLength, float curveDegrees,
            Transform[] transforms, float stripElementHeight, float stripElementDeepOffset)
        {
            float? curveRadius = CalcCurveRadius(meshLength, curveDegrees);
            Vector3[] points = new Vector3[transforms.Length + 1];
            float pointStep = 1f / transforms.Length;

            for (int i = 0; i < points.Length; i++)
            {
                // For 4 transforms the five sample offsets are -0.5, -0.25, 0, 0.25 and 0.5.
                float zeroInTheMiddleOffset = -0.5f + pointStep * i;
                points[i] = GetPosition(mode, meshLength, curveDegrees, curveRadius, zeroInTheMiddleOffset);
                points[i] += Vector3.up * stripElementHeight;
                points[i] += GetRotation(mode, curveDegrees, zeroInTheMiddleOffset) * Vector3.back *
                             stripElementDeepOffset;
            }

            // Applies only to a positive bend; a negative or zero curveDegrees leaves the samples
            // unchanged. Each odd sample that has a neighbour on both sides becomes prev + next -
            // itself, which is its mirror image through the midpoint of its neighbours. With 5
            // samples, points 1 and 3 are moved.
            if (curveDegrees > 0f)
            {
                for (int i = 1; i < points.Length; i += 2)
                {
                    // Makes sure points[i + 1] exists, so a final odd sample with no right
                    // neighbour is left alone.
                    if (points.Length >= i + 2)
                    {
                        points[i] += points[i - 1] + points[i + 1] - points[i] * 2f;
                    }
                }
            }

            for (int i = 0; i < transforms.Length; i++)
            {
                // Element i sits halfway between samples i and i + 1, so every element has two
                // samples around it.
                transforms[i].localPosition = (points[i] + points[i + 1]) * 0.5f;

                Vector3 diff = points[i + 1] - points[i];
                // Turning the piece direction by -90 degrees about Y makes the element's forward
                // axis face across the strip rather than along it.
                Vector3 fake = Quaternion.Euler(0f, -90f, 0f) * diff;

                transforms[i].localRotation = Quaternion.LookRotation(fake);
            }
        }

        /// <summary>
        /// Builds the wall as a row of quads between stations along the curve. Each station has two
        /// base vertices and two top vertices. Submesh 0 and submesh 1 are the two faces of the
        /// wall; each uses its own copy of every vertex, so RecalculateNormals gives each face its
        /// own normals.
        /// </summary>
        private static void GenerateBendedMesh(BendMode mode, ref Mesh mesh,
            float height1, float height2, float length, float curveDegrees)
        {
            float? curveRadius = CalcCurveRadius(length, curveDegrees);
            // Uses at least two segments, one per Defaults.BendedMeshDegreesPerFlatPolygon degrees
            // of bend (rounded up), and no fewer than Defaults.BendedMeshMinFlatPolygons.
            int flatPolygonsCount = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(curveDegrees) / Defaults.BendedMeshDegreesPerFlatPolygon));
            flatPolygonsCount = Mathf.Max(flatPolygonsCount, Defaults.BendedMeshMinFlatPolygons);

            // There are n + 1 stations of 4 vertices each. Each submesh has 2 triangles per
            // segment, so n * 6 indices. For n = 4 that gives 20 vertices and 24 indices per
            // submesh.
            int verticesCount = (flatPolygonsCount + 1) * 4;
            int triangleEdgesCount = (flatPolygonsCount * 2) * 3;

            // The mesh's current arrays are reused and resized to the new counts. Every slot is
            // overwritten in the loop below, so leftover values do not survive.
            Vector3[] vertices = mesh.vertices;

            if (vertices == null)
            {
                vertices = new Vector3[verticesCount];
            }
            else if (vertices.Length != verticesCount)
            {
                Array.Resize(ref vertices, verticesCount);
            }

            Vector4[] tangents = mesh.tangents;

            if (tangents == null)
            {
                tangents = new Vector4[verticesCount];
            }
            else if (tangents.Length != verticesCount)
            {
                Array.Resize(ref tangents, verticesCount);
            }

            Vector2[] uv = mesh.uv;

            if (uv == null)
            {
                uv = new Vector2[verticesCount];
            }
            else if (uv.Length != verticesCount)
            {
                Array.Resize(ref uv, verticesCount);
            }

            int[] triangles0 = mesh.subMeshCount > 0 ? mesh.GetTriangles(0) : null;
            int[] triangles1 = mesh.subMeshCount > 1 ? mesh.GetTriangles(1) : null;

            if (triangles0 == null)
            {
                triangles0 = new int[triangleEdgesCount];
            }
            else if (triangles0.Length != triangleEdgesCount)
            {
                Array.Resize(ref triangles0, triangleEdgesCount);
            }

            if (triangles1 == null)
            {
                triangles1 = new int[triangleEdgesCount];
            }
            else if (triangles1.Length != triangleEdgesCount)
            {
                Array.Resize(ref triangles1, triangleEdgesCount);
            }

            // Clears the old indices before the vertex array is replaced. Otherwise Unity would
            // reject a smaller vertex array while the old triangles still point past its end.
            mesh.triangles = null;

            for (int polyIndex = 0; polyIndex <= flatPolygonsCount; polyIndex++)
            {
                bool isEndPolygon = polyIndex == flatPolygonsCount;
                // With n = 4, stations fall at offsets -0.5, -0.25, 0, 0.25 and 0.5.
                float zeroInTheMiddleOffset = (float) polyIndex / flatPolygonsCount - 0.5f;
                Vector3 passPoint = GetPosition(mode, length, curveDegrees, curveRadius, zeroInTheMiddleOffset);
                // The height follows a half sine wave from height1 at the left end to height2 at
                // the right. With height1 = 1 and height2 = 3, the heights are 1 at offset -0.5, 2
                // at the centre and 3 at offset 0.5.
                float currentHeight = (height1 + height2) * 0.5f +
                                      Mathf.Sin(zeroInTheMiddleOffset * Mathf.PI) * (height2 - height1) * 0.5f;

                // Vertices +0 and +2 (base and top) belong to submesh 0, and +1 and +3 belong to
                // submesh 1. Adding 4 reaches the same vertex at the next station.
                int verticeZeroIndex = polyIndex * 4;

                vertices[verticeZeroIndex] = passPoint;
                vertices[verticeZeroIndex + 1] = passPoint;
                vertices[verticeZeroIndex + 2] = passPoint + Vector3.up * currentHeight;
                vertices[verticeZeroIndex + 3] = passPoint + Vector3.up * currentHeight;

                Vector4 tangent = new Vector4(0, 1, 0, 1);
                tangents[verticeZeroIndex] = tangent;
                tangents[verticeZeroIndex + 1] = tangent;
                tangents[verticeZeroIndex + 2] = tangent;
                tangents[verticeZeroIndex + 3] = tangent;

                if (!isEndPolygon)
                {
                    int triangleZeroIndex = polyIndex * 2 * 3;

                    // A quad joining this station's even vertices to the next station's.
                    triangles0[triangleZeroIndex] = verticeZeroIndex;
                    triangles0[triangleZeroIndex + 1] = verticeZeroIndex + 4;
                    triangles0[triangleZeroIndex + 2] = verticeZeroIndex + 6;
                    triangles0[triangleZeroIndex + 3] = verticeZeroIndex;
                    triangles0[triangleZeroIndex + 4] = verticeZeroIndex + 6;
                    triangles0[triangleZeroIndex + 5] = verticeZeroIndex + 2;

                    // The same quad over the odd vertex copies, wound in the opposite order so
                    // that it faces the other way.
                    triangles1[triangleZeroIndex] = verticeZeroIndex + 1;
                    triangles1[triangleZeroIndex + 1] = verticeZeroIndex + 3;
                    triangles1[triangleZeroIndex + 2] = verticeZeroIndex + 7;
                    triangles1[triangleZeroIndex + 3] = verticeZeroIndex + 1;
                    triangles1[triangleZeroIndex + 4] = verticeZeroIndex + 7;
                    triangles1[triangleZeroIndex + 5] = verticeZeroIndex + 5;
                }

                // V runs from 0 at the base to the local height divided by the taller end height.
                // With heights 1 and 3, the top edge gets V = 1/3 on the left and 1 on the right.
                float uvOffset = (currentHeight / Mathf.Max(height1, height2));

                // U runs in opposite directions for the two faces: 0.5 - offset for submesh 0 and
                // 0.5 + offset for submesh 1.
                uv[verticeZeroIndex] = new Vector2(0.5f - zeroInTheMiddleOffset, 0f);
                uv[verticeZeroIndex + 1] = new Vector2(0.5f + zeroInTheMiddleOffset, 0f);
                uv[verticeZeroIndex + 2] = new Vector2(0.5f - zeroInTheMiddleOffset, uvOffset);
                uv[verticeZeroIndex + 3] = new Vector2(0.5f + zeroInTheMiddleOffset, uvOffset);
            }

            mesh.vertices = vertices;
            mesh.tangents = tangents;
            mesh.uv = uv;

            mesh.subMeshCount = 2;
            mesh.SetTriangles(triangles0, 0);
            mesh.SetTriangles(triangles1, 1);

            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Samples the tube axis along the top edge of the wall profile and builds the top tube. It
        /// then flattens the same arrays to y = 0 and builds the bottom tube. The top tube must be
        /// built first, because the flattening loop changes axisPoints and binormals in place.
        /// </summary>
        private static void GenerateTubeMesh(BendMode mode, ref Mesh meshBottom, ref Mesh meshTop, float height1,
            float height2, float length, float curveDegrees, float tubeRadius)
        {
            float? curveRadius = CalcCurveRadius(length, curveDegrees);
            int flatPolygonsCount = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(curveDegrees) / Defaults.BendedMeshDegreesPerFlatPolygon));
            flatPolygonsCount = Mathf.Max(flatPolygonsCount, Defaults.BendedMeshMinFlatPolygons);

            Vector3[] axisPoints = new Vector3[flatPolygonsCount + 1];
            Vector3[] binormals = new Vector3[flatPolygonsCount + 1];

            for (int polyIndex = 0; polyIndex <= flatPolygonsCount; polyIndex++)
            {
                // At the first and last station, the previous or next offset goes past -0.5 or
                // 0.5. GetPosition simply continues the curve there, so the end directions still
                // come from a central difference.
                float zeroInTheMiddleOffsetPrev = (float) (polyIndex - 1) / flatPolygonsCount - 0.5f;
                float zeroInTheMiddleOffset = (float) polyIndex / flatPolygonsCount - 0.5f;
                float zeroInTheMiddleOffsetNext = (float) (polyIndex + 1) / flatPolygonsCount - 0.5f;

                Vector3 passPointPrev = GetPosition(mode, length, curveDegrees, curveRadius,
                    zeroInTheMiddleOffsetPrev);
                Vector3 passPoint = GetPosition(mode, length, curveDegrees, curveRadius, zeroInTheMiddleOffset);
                Vector3 passPointNext = GetPosition(mode, length, curveDegrees, curveRadius,
                    zeroInTheMiddleOffsetNext);

                passPointPrev.y = (height1 + height2) * 0.5f +
                                  Mathf.Sin(zeroInTheMiddleOffsetPrev * Mathf.PI) * (height2 - height1) * 0.5f;
                passPoint.y = (height1 + height2) * 0.5f +
                              Mathf.Sin(zeroInTheMiddleOffset * Mathf.PI) * (height2 - height1) * 0.5f;
                passPointNext.y = (height1 + height2) * 0.5f +
                                  Mathf.Sin(zeroInTheMiddleOffsetNext * Mathf.PI) * (height2 - height1) * 0.5f;

                axisPoints[polyIndex] = passPoint;
                // Each binormals entry is the direction from the previous sample to the next one,
                // which is the axis direction at this station.
                binormals[polyIndex] = (passPointNext - passPointPrev).normalized;
            }

            GenerateTubeMesh(ref meshTop, axisPoints, binormals, tubeRadius);

            for (int i = 0; i <= flatPolygonsCount; i++)
            {
                Vector3 point = axisPoints[i];
                point.y = 0f;
                axisPoints[i] = point;

                Vector3 binormal = binormals[i];
                binormal.y = 0f;
                // After y is dropped the direction is normalized again, so the bottom rings are
                // vertical circles around a horizontal axis.
                binormals[i] = binormal.normalized;
            }

            GenerateTubeMesh(ref meshBottom, axisPoints, binormals, tubeRadius);
        }

        /// <summary>
        /// Builds a closed tube around the given axis. It places one ring of
        /// Defaults.BendedMeshTubeDetailLevel vertices at each axis point, plus an extra copy of
        /// the first and last rings for the end caps, so each cap has its own vertices and normals.
        /// </summary>
        private static void GenerateTubeMesh(ref Mesh mesh, Vector3[] axisPoints, Vector3[] binormals,
            float radius)
        {
            int flatPolygonsCount = axisPoints.Length - 1;
            // Call the detail level D. There are n + 1 body rings plus 2 cap rings of D vertices
            // each. Triangles: 2D per segment, plus a D - 2 triangle fan for each cap. For n = 4
            // and D = 8, that is 56 vertices and 76 triangles.
            int verticesCount = (flatPolygonsCount + 1) * Defaults.BendedMeshTubeDetailLevel +
                                2 * Defaults.BendedMeshTubeDetailLevel;
            int triangleEdgesCount = flatPolygonsCount * 2 * Defaults.BendedMeshTubeDetailLevel +
                                     2 * (Defaults.BendedMeshTubeDetailLevel - 2);

            Vector3[] vertices = mesh.vertices;

            if (vertices == null)
            {
                vertices = new Vector3[verticesCount];
            }
            else if (vertices.Length != verticesCount)
            {
                Array.Resize(ref vertices, verticesCount);
            }

            Vector4[] tangents = mesh.tangents;

            if (tangents == null)
            {
                tangents = new Vector4[verticesCount];
            }
            else if (tangents.Length != verticesCount)
            {
                Array.Resize(ref tangents, verticesCount);
            }

            int[] triangles = mesh.subMeshCount > 0 ? mesh.GetTriangles(0) : null;

            if (triangles == null)
            {
                // triangleEdgesCount counts triangles, so the index array holds three times that
                // many entries.
                triangles = new int[triangleEdgesCount * 3];
            }
            else if (triangles.Length != triangleEdgesCount)
            {
                Array.Resize(ref triangles, triangleEdgesCount * 3);
            }

            mesh.triangles = null;

            int verticeIndex = 0;
            int triangleIndex = 0;

            float detAngle = 360f / Defaults.BendedMeshTubeDetailLevel;

            // Offsets -1 and axisPoints.Length add the two cap rings around the body rings. That
            // makes n + 3 consecutive blocks of D vertices.
            for (int polyIndex = -1; polyIndex <= axisPoints.Length; polyIndex++)
            {
                int firstVerticeIndex = verticeIndex;

                // The cap rings reuse the first and last axis point and direction.
                int axisIndex = Mathf.Clamp(polyIndex, 0, axisPoints.Length - 1);

                for (int div = 0; div < Defaults.BendedMeshTubeDetailLevel; div++)
                {
                    Vector3 circleCenter = axisPoints[axisIndex];
                    Vector3 binormal = binormals[axisIndex];
                    // Starts from the horizontal vector perpendicular to the axis (up crossed with
                    // the direction), scales it to the radius, and turns it about the axis in
                    // equal steps of 360 / D degrees.
                    Vector3 radi = Quaternion.AngleAxis(div * detAngle, binormal) *
                                   Vector3.Cross(Vector3.up, binormal).normalized * radius;

                    vertices[verticeIndex] = circleCenter + radi;
                    tangents[verticeIndex] = new Vector4(binormal.x, binormal.y, binormal.z, 1f);

                    verticeIndex++;
                }

                int lastVerticeIndex = verticeIndex - 1;

                // The front cap ring gets a fan. The ring at offset 0 adds no triangles, which
                // keeps the cap's vertices apart from the body. Every later body ring is joined to
                // the block just before it, and the end cap is fanned with the opposite winding.
                if (polyIndex == -1)
                {
                    FillTubeFanEdgeTriangles(triangles, ref triangleIndex, firstVerticeIndex, lastVerticeIndex, false);
                }
                else if (polyIndex == axisPoints.Length)
                {
                    FillTubeFanEdgeTriangles(triangles, ref triangleIndex, firstVerticeIndex, lastVerticeIndex, true);
                }
                else if (polyIndex > 0)
                {
                    FillTubeBodyTriangles(triangles, ref triangleIndex, firstVerticeIndex, lastVerticeIndex);
                }
            }

            mesh.vertices = vertices;
            mesh.tangents = tangents;

            mesh.subMeshCount = 1;
            mesh.SetTriangles(triangles, 0);

            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Joins the ring from verticeIndexFrom to verticeIndexTo to the ring of D vertices just
        /// before it, two triangles per side. The last vertex wraps back to the first to close the
        /// tube. This relies on the rings being consecutive blocks of equal size.
        /// </summary>
        private static void FillTubeBodyTriangles(int[] triangles, ref int triangleIndex,
            int verticeIndexFrom, int verticeIndexTo)
        {
            for (int verticeIndex = verticeIndexFrom; verticeIndex <= verticeIndexTo; verticeIndex++)
            {
                int currentVerticeIndex = verticeIndex;
                int nextVerticeIndex = verticeIndex + 1;

                if (verticeIndex == verticeIndexTo)
                {
                    nextVerticeIndex = verticeIndexFrom;
                }

                int currentPrevVerticeIndex = currentVerticeIndex - Defaults.BendedMeshTubeDetailLevel;
                int nextPrevVerticeIndex = nextVerticeIndex - Defaults.BendedMeshTubeDetailLevel;

                triangles[triangleIndex * 3] = nextPrevVerticeIndex;
                triangles[triangleIndex * 3 + 1] = nextVerticeIndex;
                triangles[triangleIndex * 3 + 2] = currentVerticeIndex;
                triangleIndex++;

                triangles[triangleIndex * 3] = nextPrevVerticeIndex;
                triangles[triangleIndex * 3 + 1] = currentVerticeIndex;
                triangles[triangleIndex * 3 + 2] = currentPrevVerticeIndex;
                triangleIndex++;
            }
        }

        /// <summary>
        /// Fans the ring from its first vertex, giving D - 2 triangles (6 for D = 8). backFace
        /// reverses the winding so the two ends of the tube face outward in opposite directions.
        /// </summary>
        private static void FillTubeFanEdgeTriangles(int[] triangles, ref int triangleIndex,
            int verticeIndexFrom, int verticeIndexTo, bool backFace)
        {
            for (int verticeIndex = verticeIndexFrom + 2; verticeIndex <= verticeIndexTo; verticeIndex++)
            {
                triangles[triangleIndex * 3] = verticeIndexFrom;

                if (backFace)
                {
                    triangles[triangleIndex * 3 + 1] = verticeIndex - 1;
                    triangles[triangleIndex * 3 + 2] = verticeIndex;
                }
                else
                {
                    triangles[triangleIndex * 3 + 1] = verticeIndex;
                    triangles[triangleIndex * 3 + 2] = verticeIndex - 1;
                }

                triangleIndex++;
            }
        }

        /// <summary>
        /// On a bent strip, a point at arc fraction t lies at the chord from the centre: length 2R
        /// sin(t * deg / 2), direction turned by half the arc angle. That keeps every point on a
        /// circle of radius R tangent to the X axis at the origin. Example: length 10, deg 90 gives
        /// R ≈ 6.37. At t = 0.5 the chord is about 4.87, turned 22.5 degrees about Y, which is
        /// about (4.50, 0, -1.86). Multiplying by Sign(curveDegrees) lets a negative bend curve the
        /// other way.
        /// </summary>
        private static Vector3 GetPosition(BendMode mode, float length, float curveDegrees, float? curveRadius,
            float zeroInTheMiddleOffset)
        {
            if (curveRadius.HasValue)
            {
                float posRadius = 2f * curveRadius.Value *
                                  Mathf.Sin(zeroInTheMiddleOffset * curveDegrees * 0.5f * Mathf.Deg2Rad) *
                                  Mathf.Sign(curveDegrees);

                switch (mode)
                {
                    default: return Vector3.right * zeroInTheMiddleOffset * length;

                    case BendMode.UShape:
                        return Quaternion.AngleAxis(zeroInTheMiddleOffset * curveDegrees * 0.5f, Vector3.up) *
                               Vector3.right *
                               posRadius;

                    // The absolute offset turns both halves the same way while posRadius keeps the
                    // offset's sign. So each left-half point is the negation of the matching
                    // right-half point.
                    case BendMode.SShape:
                        return Quaternion.AngleAxis(
                                   Mathf.Abs(zeroInTheMiddleOffset) * curveDegrees * 0.5f,
                                   Vector3.up) *
                               Vector3.right *
                               posRadius;
                }
            }

            // With no radius (a bend of 1 degree or less), points lie on a straight line along X,
            // from -length/2 to length/2.
            return Vector3.right * zeroInTheMiddleOffset * length;
        }

        /// <summary>
        /// Gives the curve direction at the offset as a yaw about Y. For UShape the ends are turned
        /// by ±curveDegrees / 2. SShape uses the absolute offset, so both ends turn the same way.
        /// </summary>
        private static Quaternion GetRotation(BendMode mode, float curveDegrees, float zeroInTheMiddleOffset)
        {
            switch (mode)
            {
                default: return Quaternion.identity;

                case BendMode.UShape: return Quaternion.AngleAxis(zeroInTheMiddleOffset * curveDegrees, Vector3.up);

                case BendMode.SShape:
                    return Quaternion.AngleAxis(Mathf.Abs(zeroInTheMiddleOffset) * curveDegrees, Vector3.up);
            }
        }

        /// <summary>
        /// Chooses the radius so that an arc of curveDegrees has length meshLength; for example, 10
        /// over 90 degrees gives about 6.37. Bends of 1 degree or less return null, and callers
        /// treat the strip as straight, which avoids dividing by a near-zero angle.
        /// </summary>
        private static float? CalcCurveRadius(float meshLength, float curveDegrees)
        {
            if (Mathf.Abs(curveDegrees) > 1f)
            {
                return meshLength / (Mathf.Abs(curveDegrees) * Mathf.Deg2Rad);
            }

            return null;
        }
    }
}
