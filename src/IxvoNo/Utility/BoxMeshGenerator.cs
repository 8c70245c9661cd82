/*
 * Builds a box whose front and back faces are rectangles with rounded corners, extruded along Z,
 * as a mesh with three submeshes: front, back and sides. GetSurfaceVertices traces the outline
 * once for each face from four quarter-circle corner arcs made by GetCornerVertices. GenerateMesh
 * fans the two faces and joins them with side quads, using separate vertex copies for the faces
 * and for the sides so their normals stay apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Utility
{
    public static class BoxMeshGenerator
    {
        /// <summary>
        /// Each corner arc has cornerSteps + 1 = 4 points, so each outline has 16 vertices.
        /// </summary>
        private const int cornerSteps = 3;

        /// <summary>
        /// Reading MeshFilter.mesh gives this filter its own mesh instance. A new mesh is created
        /// if the filter has none, and the result is assigned back.
        /// </summary>
        public static void UpdateMesh(MeshFilter meshFilterComponent, Vector3 size, float cornerRadius)
        {
            Mesh sharedMesh = meshFilterComponent.mesh;

            if (!sharedMesh)
            {
                sharedMesh = new Mesh();
            }

            sharedMesh.name = "Box procedural mesh";

            GenerateMesh(ref sharedMesh, size, cornerRadius);

            meshFilterComponent.mesh = sharedMesh;
        }

        private static void GenerateMesh(ref Mesh mesh, Vector3 size, float cornerRadius)
        {
            List<Vector3> verticesFront = new List<Vector3>(GetSurfaceVertices(size, cornerRadius, true));
            List<Vector3> verticesBack = new List<Vector3>(GetSurfaceVertices(size, cornerRadius, false));
            int surfaceVerticesCount = verticesFront.Count;

            // The order is front, back, then front and back again. Indices 0..S-1 and S..2S-1
            // serve the caps; 2S..4S-1 serve the sides, so the sides get hard edges instead of
            // normals averaged with the caps. With S = 16 that is 64 vertices.
            List<Vector3> verticesGlobal = new List<Vector3>();
            verticesGlobal.AddRange(verticesFront);
            verticesGlobal.AddRange(verticesBack);
            verticesGlobal.AddRange(verticesFront);
            verticesGlobal.AddRange(verticesBack);

            List<int> trianglesFront = new List<int>();
            List<int> trianglesBack = new List<int>();
            List<int> trianglesSide = new List<int>();

            // Fans the front outline from vertex 0, giving S - 2 triangles (14 for S = 16). The
            // outline is convex, so a fan covers it.
            for (int i = 2; i < surfaceVerticesCount; i++)
            {
                trianglesFront.Add(0);
                trianglesFront.Add(i - 1);
                trianglesFront.Add(i);
            }

            for (int i = 2; i < surfaceVerticesCount; i++)
            {
                // The same fan over the back copy, wound in reverse so it faces the other way.
                trianglesBack.Add(surfaceVerticesCount);
                trianglesBack.Add(surfaceVerticesCount + i);
                trianglesBack.Add(surfaceVerticesCount + i - 1);
            }

            for (int i = 0; i < surfaceVerticesCount; i++)
            {
                int i1 = surfaceVerticesCount * 2 + i;
                int i2 = surfaceVerticesCount * 3 + i;
                // The modulo wraps the last side quad back to the first outline vertex, closing
                // the band (32 triangles for S = 16).
                int i3 = surfaceVerticesCount * 3 + (i + 1) % surfaceVerticesCount;
                int i4 = surfaceVerticesCount * 2 + (i + 1) % surfaceVerticesCount;

                trianglesSide.Add(i1);
                trianglesSide.Add(i2);
                trianglesSide.Add(i3);
                trianglesSide.Add(i1);
                trianglesSide.Add(i3);
                trianglesSide.Add(i4);
            }

            Vector4 tangent = new Vector4(0f, 1f, 0f, 1f);

            mesh.SetVertices(verticesGlobal);
            mesh.SetTangents(verticesGlobal.ConvertAll(x => tangent));
            // Projects X and Y onto UV so the face maps 0..1 across the box. Side vertices get the
            // same projected coordinates as the face vertex they copy.
            mesh.SetUVs(0, verticesGlobal.ConvertAll(x => new Vector2(x.x / size.x + .5f, x.y / size.y + .5f)));

            mesh.subMeshCount = 3;
            mesh.SetTriangles(trianglesFront.ToArray(), 0);
            mesh.SetTriangles(trianglesBack.ToArray(), 1);
            mesh.SetTriangles(trianglesSide.ToArray(), 2);

            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Gives the outline for one face at z = -size.z/2 (front) or +size.z/2 (back). It walks
        /// the corners bottom-left, top-left, top-right, bottom-right, each arc running from one
        /// edge to the next.
        /// </summary>
        private static IEnumerable<Vector3> GetSurfaceVertices(Vector3 boxSize, float cornerRadius, bool frontFace)
        {
            float boxXHalf = boxSize.x * .5f;
            float boxYHalf = boxSize.y * .5f;
            float zOffset = boxSize.z * .5f;
            // Clamps the radius to half of the smaller side, so corner centres never cross the
            // middle. A radius of 0 makes all four points of each corner coincide at the box
            // corner.
            cornerRadius = Mathf.Min(cornerRadius, boxXHalf, boxYHalf);
            float xCenter = boxXHalf - cornerRadius;
            float yCenter = boxYHalf - cornerRadius;

            Vector3 cornerCenter = new Vector3(-xCenter, -yCenter, frontFace ? -zOffset : zOffset);

            foreach (Vector3 vertex in GetCornerVertices(cornerCenter, cornerRadius, Vector3.forward, 270f, 180f))
            {
                yield return vertex;
            }

            cornerCenter = new Vector3(-xCenter, yCenter, frontFace ? -zOffset : zOffset);

            foreach (Vector3 vertex in GetCornerVertices(cornerCenter, cornerRadius, Vector3.forward, 180f, 90f))
            {
                yield return vertex;
            }

            cornerCenter = new Vector3(xCenter, yCenter, frontFace ? -zOffset : zOffset);

            foreach (Vector3 vertex in GetCornerVertices(cornerCenter, cornerRadius, Vector3.forward, 90f, 0f))
            {
                yield return vertex;
            }

            cornerCenter = new Vector3(xCenter, -yCenter, frontFace ? -zOffset : zOffset);

            foreach (Vector3 vertex in GetCornerVertices(cornerCenter, cornerRadius, Vector3.forward, 0f, -90f))
            {
                yield return vertex;
            }
        }

        /// <summary>
        /// Sweeps from angleFrom to angleTo in cornerSteps equal steps, including both ends. It
        /// turns a vector of length radius about rotationAxis and offsets it from center. For
        /// example, 270 to 180 degrees about forward runs from straight below the centre to
        /// straight left of it.
        /// </summary>
        private static IEnumerable<Vector3> GetCornerVertices(Vector3 center, float radius, Vector3 rotationAxis,
            float angleFrom, float angleTo)
        {
            for (int i = 0; i <= cornerSteps; i++)
            {
                Vector3 point = Quaternion.AngleAxis(Mathf.Lerp(angleFrom, angleTo, i / (float) cornerSteps),
                                    rotationAxis) *
                                new Vector3(radius, 0f, 0f);
                yield return center + point;
            }
        }
    }
}
