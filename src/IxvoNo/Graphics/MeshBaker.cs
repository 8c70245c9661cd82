/*
 * Gathers the mesh assets found under the setup's client objects. Bake then walks a search root,
 * hides every active part whose mesh is one of them, and merges their geometry into one new mesh
 * on the root, moved into the root's local space. Bake keeps the merged vertex positions and the
 * parts' own UVs, and UpdateUV1 later passes them to a caller's function to write new UVs, so
 * UpdateUV1 needs a Bake before it. Each Bake replaces and destroys the previous baked mesh.
 * Without a root object the constructor stops early, and Bake and UpdateUV1 then do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Graphics
{
    /// <summary>
    /// Bakes (combines) the active copies of a model's client meshes into one mesh on the root object,
    /// so that a texture can be mapped over the whole combined surface.
    /// </summary>
    public class MeshBaker
    {
        public enum MirrorXMode
        {
            Legacy = 1,
            Normal = 2,
            Mirror = 3,
        }

        [Serializable]
        public class MeshBakerSetup
        {
            public GameObject rootGameObject; //object that shows the baked mesh
            public GameObject[] clients; //objects whose meshes (and their clones) are baked into the root

            public bool recalculateUvX;
            public bool recalculateUvY;
            public MirrorXMode mirrorXMode;
        }

        /// <summary>
        /// Copied from the setup in the constructor, even when the setup has no root object.
        /// </summary>
        public readonly bool recalculateUVX;
        public readonly bool recalculateUVY;
        public readonly MirrorXMode mirrorXMode;

        readonly MeshFilter rootMeshFilter;
        /// <summary>
        /// Bake matches parts by reference to these shared mesh assets, so every clone that shares
        /// a client's mesh asset is baked as well.
        /// </summary>
        readonly HashSet<Mesh> clientMeshes = new HashSet<Mesh>();

        Mesh bakedMesh;
        /// <summary>
        /// These two arrays run in parallel with the baked mesh: index i of each belongs to vertex
        /// i. They stay empty until the first Bake.
        /// </summary>
        Vector3[] bakedVertices = new Vector3[0]; //in the root's local space
        Vector2[] originUVs = new Vector2[0];

        /// <summary>The root object's transform; baked vertex positions are local to it.</summary>
        public Transform transform { get; private set; }

        /// <summary>
        /// Reads the setup once; later changes to the setup's clients are not seen. The root's
        /// MeshFilter and MeshRenderer are created when missing.
        /// </summary>
        public MeshBaker(MeshBakerSetup setup)
        {
            recalculateUVX = setup.recalculateUvX;
            recalculateUVY = setup.recalculateUvY;
            mirrorXMode = setup.mirrorXMode;

            if (setup.rootGameObject == null)
            {
                return;
            }

            transform = setup.rootGameObject.transform;

            Material clientMaterial = null;
            if (setup.clients != null)
            {
                foreach (var client in setup.clients)
                {
                    if (client == null)
                    {
                        continue;
                    }

                    // Inactive children are included, so a client that is hidden at construction
                    // still registers its meshes.
                    foreach (var clientFilter in client.GetComponentsInChildren<MeshFilter>(true))
                    {
                        // Filters on the root object are skipped so that the root's own mesh never
                        // counts as a client mesh.
                        if (clientFilter.sharedMesh != null && clientFilter.gameObject != setup.rootGameObject)
                        {
                            clientMeshes.Add(clientFilter.sharedMesh);
                        }

                        var clientRenderer = clientFilter.GetComponent<Renderer>();
                        // The first non-null shared material found is kept; later renderers do not
                        // replace it.
                        if (clientRenderer != null && clientMaterial == null)
                        {
                            clientMaterial = clientRenderer.sharedMaterial;
                        }
                    }
                }
            }

            rootMeshFilter = setup.rootGameObject.GetComponent<MeshFilter>();
            if (rootMeshFilter == null)
            {
                rootMeshFilter = setup.rootGameObject.AddComponent<MeshFilter>();
            }

            // An existing root renderer keeps its material; only a newly added renderer gets the
            // clients' material, which may be null.
            var rootRenderer = setup.rootGameObject.GetComponent<MeshRenderer>();
            if (rootRenderer == null)
            {
                rootRenderer = setup.rootGameObject.AddComponent<MeshRenderer>();
                rootRenderer.sharedMaterial = clientMaterial;
            }
        }

        /// <summary>
        /// Combines every active mesh under searchRoot that uses one of the clients' meshes into the root's mesh.
        /// The combined parts stop rendering by themselves.
        /// </summary>
        public void Bake(Transform searchRoot)
        {
            // Returns without touching anything when there is no root, no root filter or no client
            // mesh to match.
            if (transform == null || rootMeshFilter == null || clientMeshes.Count == 0)
            {
                return;
            }

            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            Matrix4x4 rootWorldToLocal = transform.worldToLocalMatrix;

            // A null searchRoot falls back to the root itself. Only active objects are searched.
            foreach (var meshFilter in (searchRoot != null ? searchRoot : transform).GetComponentsInChildren<MeshFilter>(false))
            {
                if (meshFilter == rootMeshFilter || meshFilter.sharedMesh == null || !clientMeshes.Contains(meshFilter.sharedMesh))
                {
                    continue;
                }

                var partRenderer = meshFilter.GetComponent<Renderer>();
                if (partRenderer != null)
                {
                    // Only the renderer is disabled and the object stays active, so the next Bake
                    // finds the same part again and rebakes it.
                    partRenderer.enabled = false;
                }

                Mesh part = meshFilter.sharedMesh;
                // Maps from the part's local space through world space into the root's local
                // space. Example: with the root at the origin and unscaled, and the part at
                // (2,0,0), vertex (0,1,0) becomes (2,1,0).
                Matrix4x4 toRoot = rootWorldToLocal * meshFilter.transform.localToWorldMatrix;
                // The part's triangle indices are shifted by this offset. Example: after a first
                // part with 24 vertices, the second part's index 0 becomes 24.
                int vertexOffset = vertices.Count;

                Vector3[] partVertices = part.vertices;
                Vector3[] partNormals = part.normals;
                Vector2[] partUVs = part.uv;
                // Normals and UVs are used only when there is exactly one per vertex. Otherwise
                // UVs become zero, and the zero normals stand as placeholders that are filled from
                // the faces below.
                bool hasNormals = partNormals != null && partNormals.Length == partVertices.Length;
                bool hasUVs = partUVs != null && partUVs.Length == partVertices.Length;

                for (int v = 0; v < partVertices.Length; v++)
                {
                    vertices.Add(toRoot.MultiplyPoint3x4(partVertices[v]));
                    normals.Add(hasNormals ? toRoot.MultiplyVector(partNormals[v]).normalized : Vector3.zero);
                    uvs.Add(hasUVs ? partUVs[v] : Vector2.zero);
                }

                //A mirrored part keeps its faces outwards only with the winding reversed
                bool mirrored = Vector3.Dot(Vector3.Cross(toRoot.MultiplyVector(Vector3.right), toRoot.MultiplyVector(Vector3.up)), toRoot.MultiplyVector(Vector3.forward)) < 0;
                // Example: a part scaled (-1,1,1) maps right to (-1,0,0); its cross product with
                // up gives (0,0,-1), and the dot product with forward is -1, so the part counts as
                // mirrored.
                int[] partTriangles = part.triangles;
                // A trailing group of fewer than three indices is ignored.
                for (int t = 0; t + 2 < partTriangles.Length; t += 3)
                {
                    int a = vertexOffset + partTriangles[t];
                    // Swapping the second and third corners reverses the winding. Example: (0,1,2)
                    // becomes (0,2,1).
                    int b = vertexOffset + (mirrored ? partTriangles[t + 2] : partTriangles[t + 1]);
                    int c = vertexOffset + (mirrored ? partTriangles[t + 1] : partTriangles[t + 2]);
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);

                    if (!hasNormals)
                    {
                        //A part without normals gets smooth ones from its faces
                        Vector3 faceNormal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                        // The unnormalized cross product grows with the face's area, so larger
                        // faces weigh more in the averaged normal. Because the winding has already
                        // been corrected, it points outwards.
                        normals[a] += faceNormal;
                        normals[b] += faceNormal;
                        normals[c] += faceNormal;
                    }
                }

                if (!hasNormals)
                {
                    // Only this part's vertices are normalized. A vertex that no triangle uses
                    // keeps a zero normal, since the normalized zero vector is zero.
                    for (int v = vertexOffset; v < vertices.Count; v++)
                    {
                        normals[v] = normals[v].normalized;
                    }
                }
            }

            var previousMesh = bakedMesh;
            bakedMesh = new Mesh();
            bakedMesh.name = transform.name + " (baked)";
            // 16-bit indices cannot address more than 65535 vertices, so 70000 vertices need
            // 32-bit indices. The format is set before the triangles are assigned.
            if (vertices.Count > 65535)
            {
                bakedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            // Kept for UpdateUV1, which needs the root-local positions and the parts' original
            // UVs.
            bakedVertices = vertices.ToArray();
            originUVs = uvs.ToArray();
            bakedMesh.vertices = bakedVertices;
            bakedMesh.uv = originUVs;
            bakedMesh.normals = normals.ToArray();
            bakedMesh.triangles = triangles.ToArray();
            bakedMesh.RecalculateBounds();
            rootMeshFilter.sharedMesh = bakedMesh;

            // The old mesh is destroyed only after the filter points at the new one. A Bake that
            // matches nothing still replaces it with an empty mesh.
            if (previousMesh != null)
            {
                UnityEngine.Object.Destroy(previousMesh);
            }
        }

        /// <summary>
        /// Rewrites the baked mesh's first UV set: each vertex gets uvFromPosition(position local to the root, the part's own UV).
        /// </summary>
        public void UpdateUV1(Func<Vector3, Vector2, Vector2> uvFromPosition)
        {
            if (bakedMesh == null || uvFromPosition == null)
            {
                return;
            }

            // originUVs is never overwritten here, so each call starts again from the parts' own
            // UVs rather than from the previous call's output.
            var newUVs = new Vector2[bakedVertices.Length];
            for (int i = 0; i < bakedVertices.Length; i++)
            {
                newUVs[i] = uvFromPosition(bakedVertices[i], originUVs[i]);
            }

            bakedMesh.uv = newUVs;
        }
    }
}
