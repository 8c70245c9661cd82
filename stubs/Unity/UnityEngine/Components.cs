// Stand-in for Unity's built-in components and assets: the state the code reads and writes. Nothing is drawn,
// simulated or lit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        private Vector2 anchored;

        /// <summary>Moving the anchored position moves the local position with it.</summary>
        public Vector2 anchoredPosition
        {
            get => anchored;
            set
            {
                localPosition += (Vector3)(value - anchored);
                anchored = value;
            }
        }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rect in local space: the anchors' span of the parent's rect plus sizeDelta, placed by the
        /// pivot. A root canvas spans the screen.</summary>
        public Rect rect
        {
            get
            {
                var parentSize = parent is RectTransform parentRect ? parentRect.rect.size
                    : GetComponent<Canvas>() ? new Vector2(Screen.width, Screen.height) : Vector2.zero;
                var size = parent is RectTransform ? sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentSize) : parentSize == Vector2.zero ? sizeDelta : parentSize;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override void CopyPose(Transform from)
        {
            base.CopyPose(from);
            if (!(from is RectTransform rect)) return;
            anchorMin = rect.anchorMin;
            anchorMax = rect.anchorMax;
            anchored = rect.anchored;
            sizeDelta = rect.sizeDelta;
            pivot = rect.pivot;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }
    }

    /// <summary>Screen and UI-plane conversions: with no camera (an overlay canvas) screen points are world points.</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = screenPoint;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var normal = rect.rotation * Vector3.back;
                float denominator = Vector3.Dot(ray.direction, normal);
                if (Math.Abs(denominator) < 1e-6f) return false;
                float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
                if (distance < 0) return false;
                world = ray.GetPoint(distance);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }

    /// <summary>A renderer's materials and world bounds; nothing is drawn. Reading material(s) gives the renderer its
    /// own copies first, as Unity does.</summary>
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool ownsMaterials;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_Materials);
        }

        public Material[] materials
        {
            get
            {
                if (!ownsMaterials)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    ownsMaterials = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                ownsMaterials = true;
            }
        }

        public Material material
        {
            get
            {
                var own = materials;
                return own.Length > 0 ? own[0] : null;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterials = true;
            }
        }

        /// <summary>The world box around the mesh of the object's MeshFilter.</summary>
        public Bounds bounds
        {
            get
            {
                // Every renderer kind looks for a MeshFilter here. A SkinnedMeshRenderer or
                // ParticleSystemRenderer, whose bounds Unity takes from its own mesh or particles,
                // gets a zero-size box at the object's position.
                var filter = GetComponent<MeshFilter>();
                var mesh = filter ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                // The mesh's bounds are recomputed from its vertices on each read, whereas Unity
                // uses the bounds the mesh already holds.
                mesh.RecalculateBounds();
                var local = mesh.bounds;
                var result = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    result.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace { get; set; } = true;
        public int positionCount { get; set; } = 2;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        private bool ownsMesh;

        public Mesh sharedMesh { get; set; }

        /// <summary>The filter's own mesh: the first read copies the shared mesh, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh || sharedMesh == null)
                {
                    sharedMesh = sharedMesh == null ? new Mesh() : new Mesh(sharedMesh) { name = sharedMesh.name + " Instance" };
                    ownsMesh = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownsMesh = true;
            }
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Bounds bounds => worldBounds;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // The ray is tested against the world-aligned box around the collider, not its shape.
            // A sphere, capsule, mesh or rotated box is hit at points where Unity's exact shape
            // test can miss.
            if (!enabled || !worldBounds.IntersectRay(ray, out float distance) || distance > maxDistance) return false;
            hitInfo = RaycastHit.On(this, ray, distance);
            return true;
        }

        /// <summary>The nearest point of the collider's box to the given point (the point itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            // The clamp uses the world-aligned box, so for a rotated or non-box collider the point
            // can lie off the collider; Unity gives the nearest point on the real shape.
            var box = worldBounds;
            return new Vector3(Mathf.Clamp(position.x, box.min.x, box.max.x), Mathf.Clamp(position.y, box.min.y, box.max.y), Mathf.Clamp(position.z, box.min.z, box.max.z));
        }

        /// <summary>The collider's local box.</summary>
        internal virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>The world box around the local box's corners.</summary>
        internal Bounds worldBounds
        {
            get
            {
                var local = localBounds;
                var result = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    result.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return result;
            }
        }

        internal override void OnDestroyInternal()
        {
            all.Remove(this);
            base.OnDestroyInternal();
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds localBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Non-uniform scale stretches this box per axis, whereas Unity scales a sphere collider's
        /// radius by the largest axis of the scale.
        /// </summary>
        internal override Bounds localBounds => new Bounds(center, Vector3.one * (radius * 2));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>
        /// The capsule always lies along local y; Unity's capsule has a direction that can pick x
        /// or z.
        /// </summary>
        internal override Bounds localBounds => new Bounds(center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds localBounds
        {
            get
            {
                if (sharedMesh == null) return base.localBounds;
                // This recomputes the bounds on each read, as Renderer.bounds does.
                sharedMesh.RecalculateBounds();
                return sharedMesh.bounds;
            }
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightRenderMode renderMode { get; set; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100f;
    }

    /// <summary>The colour and alpha a graphic is drawn with; kept, not drawn.</summary>
    public class CanvasRenderer : Component
    {
        private Color color = Color.white;

        public void SetColor(Color color) => this.color = color;
        public void SetAlpha(float alpha) => color.a = alpha;
    }

    /// <summary>A reflection probe; the stand-in renders nothing, so a probe render finishes at once.</summary>
    public class ReflectionProbe : Behaviour
    {
        private int renderedId;

        public int RenderProbe() => ++renderedId;
        public bool IsFinishedRendering(int renderId) => renderId <= renderedId;
    }

    /// <summary>A mesh's arrays, with its triangles split into sub-meshes as Unity keeps them.</summary>
    public class Mesh : Object
    {
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// These getters hand out the stored arrays themselves, so writing into one changes the
        /// mesh at once; Unity's getters return copies, which take effect only when assigned back.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; private set; }
        public bool isReadable => true;
        /// <summary>Kept only: the index arrays here hold any int.</summary>
        public Rendering.IndexFormat indexFormat { get; set; }

        public Mesh() { name = ""; }

        /// <summary>A copy of the arrays (Instantiate's copy of a mesh).</summary>
        internal Mesh(Mesh source)
        {
            vertices = (Vector3[])source.vertices.Clone();
            normals = (Vector3[])source.normals.Clone();
            tangents = (Vector4[])source.tangents.Clone();
            uv = (Vector2[])source.uv.Clone();
            colors = (Color[])source.colors.Clone();
            subMeshes = source.subMeshes.ConvertAll(t => (int[])t.Clone());
            bounds = source.bounds;
            name = source.name;
        }

        /// <summary>All sub-meshes' triangles; setting them leaves one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var subMesh in subMeshes) all.AddRange(subMesh);
                return all.ToArray();
            }
            set => subMeshes = new List<int[]> { value ?? new int[0] };
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh) => subMeshes[submesh] = (int[])triangles.Clone();
        public void SetTriangles(List<int> triangles, int submesh) => subMeshes[submesh] = triangles.ToArray();
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept. Unity stores channels 1 and up as further UV sets, and this
            // mesh has no place for those.
            if (channel == 0) uv = uvs.ToArray();
        }

        /// <summary>Each vertex's normal: the normalized sum of the (area-weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            var all = triangles;
            for (int i = 0; i + 2 < all.Length; i += 3)
            {
                int a = all[i], b = all[i + 1], c = all[i + 2];
                var face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normals = sums;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Tangents are left as they were set, whereas Unity computes them from the normals and
        /// UVs.
        /// </summary>
        public void RecalculateTangents() { }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>A shader by name; every name is known, as the stand-in draws nothing.</summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    /// <summary>A render target of a given size; the stand-in renders nothing into it.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int antiAliasing { get; set; } = 1;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

        public void DiscardContents() { }

        /// <summary>
        /// Each call makes a new texture, ignoring format and readWrite, and ReleaseTemporary
        /// destroys it; Unity keeps released textures in a pool to hand out again.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
            new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is copied; Unity draws the source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; this.inWeight = inWeight; this.outWeight = outWeight;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    /// <summary>Colour and alpha keys blended linearly (Unity's default mode); without keys, white.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey { color = Color.white, time = 0 }, new GradientColorKey { color = Color.white, time = 1 } };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey { alpha = 1, time = 0 }, new GradientAlphaKey { alpha = 1, time = 1 } };

        public Color Evaluate(float time)
        {
            var colors = Array.ConvertAll(m_ColorKeys, k => (k.time, new Vector4(k.color.r, k.color.g, k.color.b, 0)));
            var alphas = Array.ConvertAll(m_AlphaKeys, k => (k.time, new Vector4(k.alpha, 0, 0, 0)));
            var rgb = Blend(colors, time);
            return new Color(rgb.x, rgb.y, rgb.z, Blend(alphas, time).x);
        }

        private static Vector4 Blend((float time, Vector4 value)[] keys, float time)
        {
            if (keys.Length == 0) return new Vector4(1, 1, 1, 1);
            Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / Math.Max(keys[i].time - keys[i - 1].time, 1e-6f);
                    var a = keys[i - 1].value;
                    var b = keys[i].value;
                    return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, 0);
                }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>Unity's built-in layer names.</summary>
    public struct LayerMask
    {
        private static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only the built-in names are found. A layer name the project defines gives -1 here, where
        /// Unity gives its layer number.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtin, layerName);
    }

    public class AnimationCurve
    {
        public readonly List<Keyframe> keys = new List<Keyframe>();
        public int AddKey(Keyframe key)
        {
            // Keys are appended in call order and the last index is returned. Unity inserts by
            // time, returns the sorted position, and gives -1 for a time that already has a key.
            keys.Add(key);
            return keys.Count - 1;
        }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    /// <summary>A clip's settings; its curves are not kept, so sampling it moves nothing.</summary>
    public class AnimationClip : Object
    {
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public float length => 0f;

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : MonoBehaviour { }

    /// <summary>Sets its canvas's scaleFactor each frame, by Unity's rules for the constant and screen-size modes.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }

        protected override void OnEnable() => Handle();

        private void Update() => Handle();

        private void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (!canvas) return;
            // ConstantPhysicalSize falls back to scaleFactor, as ConstantPixelSize does, whereas
            // Unity derives its factor from the screen's DPI.
            canvas.scaleFactor = uiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeFactor() : scaleFactor;
        }

        private float ScreenSizeFactor()
        {
            float widthRatio = Screen.width / referenceResolution.x, heightRatio = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Math.Min(widthRatio, heightRatio);
                case ScreenMatchMode.Shrink: return Math.Max(widthRatio, heightRatio);
                default:
                    float log = (float)(Math.Log(widthRatio, 2) * (1 - matchWidthOrHeight) + Math.Log(heightRatio, 2) * matchWidthOrHeight);
                    return (float)Math.Pow(2, log);
            }
        }
    }
}
