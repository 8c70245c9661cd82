/*
 * Builds and maintains a ground plane for the scene: a floor slab, a soft drop shadow under it and
 * a line grid on top, all parented to one controller object turned 180 degrees about Y. The object
 * must be built through CreateSceneEdges, which creates the three children that the other members
 * read without null checks. UpdateSceneEdges then sets the floor material and artboard values on
 * two option components on the floor. It regenerates all three meshes from the scene's X and Z
 * extents, centred on the controller's origin, once both components have taken their values.
 */
using System.Collections.Generic;
using BelnoMex.Core;
using IxvoNo.Data;
using IxvoNo.Root;
using BelnoMex.Scene.Floor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxvoNo.SceneControllers
{
    public class SceneFloorController : MonoBehaviour
    {
        /// <summary>
        /// Both option components are added to the floor object by SetupFloorArtboard and stay null
        /// until then. UpdateSceneEdges writes their Value to pick the floor material and artboard.
        /// </summary>
        public ProductControllerOptionBannerMulti ArtboardController { get; private set; }
        public ProductControllerOptionMaterialSwitcher MaterialSelector { get; private set; }
        /// <summary>
        /// The three children of this object. DestroySceneEdges uses floorGO to tell whether the
        /// object has been built.
        /// </summary>
        GameObject floorGO;
        GameObject shadowGO;
        GameObject gridGO;

        /// <summary>
        /// Entry point that builds the object. The rotation is set before the children are created,
        /// and each child takes it on when parented.
        /// </summary>
        public static SceneFloorController CreateSceneEdges() {
            var sceneLayouts = new GameObject("SceneFloorController").AddComponent<SceneFloorController>();
            sceneLayouts.transform.position = Vector3.zero;
            sceneLayouts.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
            sceneLayouts.CreateSceneEndgesInstance();
            return sceneLayouts;
        }

				/// <summary>
				/// Creates the three children with empty MeshFilters, which UpdateSceneEdges fills
				/// later. The floor renderer starts without a material because the switcher set up
				/// next drives it. The shadow and the grid reuse the same shadow material.
				/// </summary>
				void CreateSceneEndgesInstance() {
					floorGO = new GameObject("SceneFloor");
					floorGO.AddComponent<MeshFilter>();
					var meshRenderer = floorGO.AddComponent<MeshRenderer>();
					meshRenderer.material = null;
					// SetParent with worldPositionStays false keeps an identity local transform,
					// so each child sits at the controller's origin and inherits its 180-degree
					// turn.
					floorGO.transform.SetParent(transform, false);
					SetupFloorArtboard(meshRenderer);

					shadowGO = new GameObject("SceneShadow");
					shadowGO.AddComponent<MeshFilter>();
					meshRenderer = shadowGO.AddComponent<MeshRenderer>();
					meshRenderer.material = FloorController.GetFloorShadowMaterial();
					shadowGO.transform.SetParent(transform, false);

					gridGO = new GameObject("SceneGrid");
					gridGO.AddComponent<MeshFilter>();
					meshRenderer = gridGO.AddComponent<MeshRenderer>();
					meshRenderer.material = FloorController.GetFloorShadowMaterial();
					gridGO.transform.SetParent(transform, false);
				}
        /// <summary>
        /// Points both option components at material slot 0 of the floor renderer. The banner
        /// starts as a square of MaxFloorArtboardResolution on each side, and UpdateSceneEdges
        /// later reshapes it to the floor's aspect ratio.
        /// </summary>
        void SetupFloorArtboard(MeshRenderer meshRenderer) {
            MaterialSelector = floorGO.AddComponent<ProductControllerOptionMaterialSwitcher>();
            Root.Root.LocalResources.GetScriptableObject<FloorMaterials>(null).ApplyAllMaterialsTo(MaterialSelector);
            MaterialSelector.TargetRenderer = meshRenderer;
            MaterialSelector.MaterialIndex = (0);
            ArtboardController = floorGO.AddComponent<ProductControllerOptionBannerMulti>();
            var bannerInfo = new ProductControllerOptionBannerMulti.BannerInfo {
                bannerRenderer = meshRenderer,
                materialIndex = (0),
                artboardResolution = new Vector2Int(
                    (int) Defaults.MaxFloorArtboardResolution,
                    (int) Defaults.MaxFloorArtboardResolution
                )
            };
            // A single banner entry, which UpdateSceneEdges edits in place through BannersInfo[0].
            ArtboardController.BannersInfo = (new List<ProductControllerOptionBannerMulti.BannerInfo> {bannerInfo});
        }
        /// <summary>
        /// Applies a new scene size, floor material, grid spacing and visibility. The values are
        /// set first and the mesh rebuild is deferred into the nested callbacks, while the
        /// visibility change takes effect at once.
        /// </summary>
        public void UpdateSceneEdges(
            Vector3 sceneDimensions,
            string floorMaterial,
            float gridSize,
            bool floorEnabled
        ) {
	        var floorArtboard = FloorController.GetFloorArtboard();
            // A null or empty floorMaterial falls back to the document's default floor material id
            // from the client config.
            MaterialSelector.Value = string.IsNullOrEmpty(floorMaterial) ?
                Root.Root.ClientConfig.documentConfig.defaultFloorMaterialId :
                floorMaterial;
            // Scales the artboard to the floor's X:Z ratio, with the longer side at
            // MaxFloorArtboardResolution. Example, with R for that maximum: dimensions (4, y, 2)
            // give (4, 2) / 4 * R = (R, R/2), rounded to whole pixels.
            ArtboardController.BannersInfo[0].artboardResolution = Vector2Int.RoundToInt( new Vector2(sceneDimensions.x, sceneDimensions.z) / Mathf.Max(sceneDimensions.x, sceneDimensions.z) * (float)Defaults.MaxFloorArtboardResolution);
            // With no artboard from FloorController, the banner gets its empty value instead of a
            // null or empty string.
            ArtboardController.Value = string.IsNullOrEmpty(floorArtboard) ?
	            ProductControllerOptionBannerMulti.GetEmptyValue() :
	            floorArtboard;
            // The rebuild is registered on the artboard controller only from inside the material
            // selector's callback. Each closure keeps the sizes passed to this call.
            MaterialSelector.ExecuteWhenValueSetted(() => {
                ArtboardController.ExecuteWhenValueSetted(() => {
                    floorGO.GetComponent<MeshFilter>().mesh = GenerateMeshFloor(sceneDimensions);
                    shadowGO.GetComponent<MeshFilter>().mesh = GenerateMeshShadow(sceneDimensions);
                    gridGO.GetComponent<MeshFilter>().mesh = GenerateMeshGrid(sceneDimensions, gridSize);	
                });
            });
            
            // Runs before the deferred rebuild. Enabling the floor also re-enables the grid, even
            // after SetGridEnabled(false).
            floorGO.SetActive(floorEnabled);
            shadowGO.SetActive(floorEnabled);
            gridGO.SetActive(floorEnabled);
        }
        /// <summary>
        /// Toggles only the grid. The next UpdateSceneEdges call overrides it with floorEnabled.
        /// </summary>
        public void SetGridEnabled(bool gridEnabled) {
	        gridGO.SetActive(gridEnabled);
        }

        /// <summary>
        /// A second call finds floorGO null and does nothing. Destroying the controller's
        /// GameObject also removes the three parented children.
        /// </summary>
        public void DestroySceneEdges() {
            if (floorGO) {
                floorGO = null;
                shadowGO = null;
                gridGO = null;
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Builds a flat shadow at y = -0.2, below the floor's bottom face at -0.05. An inner
        /// rectangle the size of the footprint has alpha 0.15, and an outer rectangle 0.1 wider on
        /// each side has alpha 0, so the four skirt quads fade it out. Example: x = 4, z = 2 give
        /// inner corners at (±2, ±1) and outer corners at (±2.1, ±1.1).
        /// </summary>
        static Mesh GenerateMeshShadow(Vector3 sceneDimensions) {
            var mesh = new Mesh {name = "SceneShadow"};
            Vector3 origin = new Vector3(0, -0.2f, 0);

            var dx = new Vector3(0.5f * sceneDimensions.x, 0, 0);
            var dx2 = dx + Vector3.right * 0.1f;

            var dz = new Vector3(0, 0, 0.5f * sceneDimensions.z);
            var dz2 = dz + Vector3.forward * 0.1f;

            var a = origin - dx - dz;
            var b = origin - dx + dz;
            var c = origin + dx + dz;
            var d = origin + dx - dz;
            var a1 = origin - dx2 - dz2;
            var b1 = origin - dx2 + dz2;
            var c1 = origin + dx2 + dz2;
            var d1 = origin + dx2 - dz2;

            // Indices 0-3 are the inner corners and 4-7 the matching outer ones; the triangle list
            // relies on this order.
            mesh.vertices = new[] {a, b, c, d, a1, b1, c1, d1};

            var topColors = new Color(0, 0, 0, 0.15f);
            var bottomColors = new Color(0, 0, 0, 0.0f);
            mesh.colors = new[] {topColors, topColors, topColors, topColors, bottomColors,
                bottomColors, bottomColors, bottomColors};

            mesh.triangles = new[] {
                0, 1, 2, 0, 2, 3, //top
                0, 4, 5, 0, 5, 1, //Lft
                1, 5, 6, 1, 6, 2, //fwd
                2, 6, 7, 2, 7, 3, //rgt
                3, 7, 4, 3, 4, 0, //bwd
            };

            return mesh;
        }

        /// <summary>
        /// One cuboid spanning the footprint, with its top face at y = 0 and 0.05 thick, using the
        /// non-wrapping UV layout.
        /// </summary>
        static Mesh GenerateMeshFloor(Vector3 sceneDimensions) {
            var meshSource = new MeshSource();
            Vector3 floorMax = new Vector3(0.5f * sceneDimensions.x, 0, 0.5f * sceneDimensions.z);
            Vector3 floorMin = new Vector3(-0.5f * sceneDimensions.x, -0.05f, -0.5f * sceneDimensions.z);
            AddCuboid(ref meshSource, floorMin, floorMax, false);
            var mesh = new Mesh {name = "SceneFloor"};
            ApplyMeshSource(mesh, meshSource);
            return mesh;
        }
        /// <summary>
        /// Draws each line as a strip at y = 0.001, just above the floor top at 0. It first adds
        /// lines running along Z at every gridSize step in X from -x/2 up to x/2, then lines
        /// running along X stepping in Z. Example: x = 2 and gridSize = 0.5 give lines at x = -1,
        /// -0.5, 0, 0.5 and 1, which is 30 vertices.
        /// </summary>
        static Mesh GenerateMeshGrid(Vector3 sceneDimensions, float gridSize) {
            var mesh = new Mesh {name = "SceneGrid"};
            Color topColors = new Color(0, 0, 0, 0.3f);
            Color bottomColors = new Color(0, 0, 0, 0);
            List<Vector3> verts = new List<Vector3>();
            List<Color> colors = new List<Color>();
            List<int> tris = new List<int>();
            float pos = 0.5f * sceneDimensions.z;
            for (float x = -0.5f * sceneDimensions.x; x <= 0.5f * sceneDimensions.x; x += gridSize) {
                // Six vertices per line: a centre pair at alpha 0.3 and side pairs offset by ±0.02
                // at alpha 0. Four triangles make a strip 0.04 wide that fades at its edges, and
                // vertsLength is this line's base index.
                int vertsLength = verts.Count;
                verts.Add(new Vector3(x, 0.001f, pos));
                verts.Add(new Vector3(x, 0.001f, -pos));
                verts.Add(new Vector3(x + 0.02f, 0.001f, pos));
                verts.Add(new Vector3(x + 0.02f, 0.001f, -pos));
                verts.Add(new Vector3(x - 0.02f, 0.001f, pos));
                verts.Add(new Vector3(x - 0.02f, 0.001f, -pos));
                colors.Add(topColors);
                colors.Add(topColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 2);
                tris.Add(vertsLength + 1);
                tris.Add(vertsLength + 1);
                tris.Add(vertsLength + 2);
                tris.Add(vertsLength + 3);
                tris.Add(vertsLength + 4);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 5);
                tris.Add(vertsLength + 5);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 1);
            }

            // Same strip layout as above, with the side offsets in Z instead of X.
            float posX = 0.5f * sceneDimensions.x;
            for (float z = -0.5f * sceneDimensions.z; z <= 0.5f * sceneDimensions.z; z += gridSize) {
                int vertsLength = verts.Count;
                verts.Add(new Vector3(posX, 0.001f, z));
                verts.Add(new Vector3(-posX, 0.001f, z));
                verts.Add(new Vector3(posX, 0.001f, z - 0.02f));
                verts.Add(new Vector3(-posX, 0.001f, z - 0.02f));
                verts.Add(new Vector3(posX, 0.001f, z + 0.02f));
                verts.Add(new Vector3(-posX, 0.001f, z + 0.02f));
                colors.Add(topColors);
                colors.Add(topColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                colors.Add(bottomColors);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 2);
                tris.Add(vertsLength + 1);
                tris.Add(vertsLength + 1);
                tris.Add(vertsLength + 2);
                tris.Add(vertsLength + 3);
                tris.Add(vertsLength + 4);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 5);
                tris.Add(vertsLength + 5);
                tris.Add(vertsLength);
                tris.Add(vertsLength + 1);
            }

            mesh.vertices = verts.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = tris.ToArray();
            return mesh;
        }

        /// <summary>
        /// Appends a box to meshSource as 24 vertices, four per face in the order top, +X, -Z, +Z,
        /// -X, bottom. Each face gets its own normals, tangents and UVs, giving hard edges. Indices
        /// are offset by the existing vertex count, so several cuboids can share one MeshSource,
        /// and overrideNormal, when given, replaces every normal.
        /// </summary>
        static void AddCuboid(ref MeshSource meshSource, Vector3 min, Vector3 max, bool uvWrapSides,
            Vector3? overrideNormal = null) {
            int vertexAddition = meshSource.vertices.Count;
            var p0 = new Vector3(min.x, max.y, min.z);
            var p1 = new Vector3(min.x, max.y, max.z);
            var p2 = new Vector3(max.x, max.y, max.z);
            var p3 = new Vector3(max.x, max.y, min.z);
            var p4 = new Vector3(min.x, min.y, min.z);
            var p5 = new Vector3(min.x, min.y, max.z);
            var p6 = new Vector3(max.x, min.y, max.z);
            var p7 = new Vector3(max.x, min.y, min.z);
            meshSource.vertices.AddRange(new[] {
                p0, p1, p2, p3,
                p3, p2, p6, p7,
                p0, p3, p7, p4,
                p2, p1, p5, p6,
                p1, p0, p4, p5,
                p7, p4, p5, p6,
            });
            // The normal blocks must follow the face order of the vertex list above.
            if (overrideNormal == null) {
                meshSource.normals.AddRange(new[] {
                    Vector3.up, Vector3.up, Vector3.up, Vector3.up,
                    Vector3.right, Vector3.right, Vector3.right, Vector3.right,
                    Vector3.back, Vector3.back, Vector3.back, Vector3.back,
                    Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward,
                    Vector3.left, Vector3.left, Vector3.left, Vector3.left,
                    Vector3.down, Vector3.down, Vector3.down, Vector3.down,
                });
            }
            else {
                for (int i = 0; i < 24; i++)
                    meshSource.normals.Add(overrideNormal.Value);
            }
            Vector4 tangentX1 = new Vector4(0, 0, 1, 1);
            Vector4 tangentX2 = new Vector4(0, 0, 1, 1);
            Vector4 tangentUp = new Vector4(0, 1, 0, 1);
            Vector4 tangentDown = new Vector4(0, -1, 0, 1);
            Vector4 tangentZ1 = new Vector4(0, 0, 1, 1);
            Vector4 tangentZ2 = new Vector4(0, 0, 1, 1);
            meshSource.tangents.AddRange(new[] {
                tangentX1, tangentX1, tangentX1, tangentX1,
                tangentX2, tangentX2, tangentX2, tangentX2,
                tangentUp, tangentUp, tangentUp, tangentUp,
                tangentDown, tangentDown, tangentDown, tangentDown,
                tangentZ1, tangentZ1, tangentZ1, tangentZ1,
                tangentZ2, tangentZ2, tangentZ2, tangentZ2,
            });

            Vector2 u0 = Vector2.zero;
            Vector2 u1 = Vector2.up;
            Vector2 u2 = Vector2.one;
            Vector2 u3 = Vector2.right;
            // Top and bottom get the same UVs in both layouts. Without wrapping, each side face's
            // UVs collapse onto one edge of the unit square.
            if (uvWrapSides) {
                meshSource.uvs.AddRange(new[] {
                    u0, u1, u2, u3,
                    u1, u2, u3, u0,
                    u1, u2, u3, u0,
                    u1, u2, u3, u0,
                    u1, u2, u3, u0,
                    u3, u0, u1, u2,
                });
            }
            else {
                meshSource.uvs.AddRange(new[] {
                    u0, u1, u2, u3,
                    u3, u2, u2, u3,
                    u0, u3, u3, u0,
                    u2, u1, u1, u2,
                    u1, u0, u0, u1,
                    u3, u0, u1, u2,
                });
            }

            // Two triangles per face over its four vertices. The bottom face lists its indices in
            // reversed order from the others.
            meshSource.triangles.AddRange(new[] {
                vertexAddition, vertexAddition + 1, vertexAddition + 2,
                vertexAddition, vertexAddition + 2, vertexAddition + 3,
                vertexAddition + 4, vertexAddition + 5, vertexAddition + 6,
                vertexAddition + 4, vertexAddition + 6, vertexAddition + 7,
                vertexAddition + 8, vertexAddition + 9, vertexAddition + 10,
                vertexAddition + 8, vertexAddition + 10, vertexAddition + 11,
                vertexAddition + 12, vertexAddition + 13, vertexAddition + 14,
                vertexAddition + 12, vertexAddition + 14, vertexAddition + 15,
                vertexAddition + 16, vertexAddition + 17, vertexAddition + 18,
                vertexAddition + 16, vertexAddition + 18, vertexAddition + 19,
                vertexAddition + 20, vertexAddition + 22, vertexAddition + 21,
                vertexAddition + 20, vertexAddition + 23, vertexAddition + 22,
            });
        }

        /// <summary>
        /// Copies the collected lists into the mesh as submesh 0. Vertices are set before the
        /// triangles that index them.
        /// </summary>
        static void ApplyMeshSource(Mesh mesh, MeshSource meshSource) {
            mesh.SetVertices(meshSource.vertices);
            mesh.SetNormals(meshSource.normals);
            mesh.SetTangents(meshSource.tangents);
            mesh.SetUVs(0, meshSource.uvs);
            mesh.SetTriangles(meshSource.triangles, 0);
        }

        /// <summary>
        /// Parallel per-vertex lists, plus triangle indices into vertices, filled by AddCuboid.
        /// </summary>
        class MeshSource
        {
            public readonly List<Vector3> vertices = new List<Vector3>();
            public readonly List<Vector3> normals = new List<Vector3>();
            public readonly List<Vector4> tangents = new List<Vector4>();
            public readonly List<Vector2> uvs = new List<Vector2>();
            public readonly List<int> triangles = new List<int>();
        }
    }
}
