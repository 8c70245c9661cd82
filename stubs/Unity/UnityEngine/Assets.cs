// Stand-in for Unity's asset types: textures hold their pixels in memory; PNG/JPEG encoding and
// decoding is handed on to StbImageSharp / StbImageWriteSharp. Rendering is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        internal TextureFormat format;

        private static Texture2D white;

        /// <summary>The pixels are held in memory: always readable.</summary>
        public bool isReadable => true;

        /// <summary>Unity's 4x4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4) { name = "UnityWhite" };
                for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                return white;
            }
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mip chain flag is ignored and no mip levels are made, where Unity builds them; the
        /// format is only stored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
            name = "";
        }

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }

        /// <summary>Raw bytes laid out as Unity lays them: rows from the bottom up, RGBA32 or RGB24.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // ARGB32 data is read here in RGBA order with alpha last, whereas Unity's ARGB32 raw
            // bytes put alpha first.
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            if (data.Length < width * height * channels) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[i * channels], data[i * channels + 1], data[i * channels + 2], channels == 4 ? data[i * channels + 3] : (byte)255);
        }

        /// <summary>
        /// Empty here, because there is no GPU copy to upload to; in Unity, pixel changes reach
        /// rendering only after Apply.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads the active render target; the stand-in renders nothing, so the pixels read are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    pixels[(destY + y) * width + destX + x] = default;
        }

        /// <summary>Unity's rule: a failed decode leaves the texture as an 8x8 placeholder and returns false.</summary>
        internal bool Decode(byte[] data)
        {
            try
            {
                var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                Resize(image.Width, image.Height);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int source = ((height - 1 - y) * width + x) * 4;
                        pixels[y * width + x] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
                    }
                return true;
            }
            catch (Exception)
            {
                Resize(8, 8);
                return false;
            }
        }

        internal byte[] Encode(bool png, int quality)
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var pixel = pixels[(height - 1 - y) * width + x];
                    int target = (y * width + x) * 4;
                    data[target] = pixel.r; data[target + 1] = pixel.g; data[target + 2] = pixel.b; data[target + 3] = pixel.a;
                }
            using (var stream = new MemoryStream())
            {
                var writer = new StbImageWriteSharp.ImageWriter();
                if (png) writer.WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                else writer.WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new UnityException("SetPixels32: size of data to be filled was larger than the size of data");
            Array.Copy(colors, pixels, colors.Length);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode(true, 0);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.Encode(false, quality);
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.Encode(false, 75);
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        /// <summary>Unity's conversion: each channel clamped to 0..1 and rounded to 0..255.</summary>
        public static implicit operator Color32(Color c) =>
            new Color32((byte)Math.Round(Mathf.Clamp01(c.r) * 255f), (byte)Math.Round(Mathf.Clamp01(c.g) * 255f), (byte)Math.Round(Mathf.Clamp01(c.b) * 255f), (byte)Math.Round(Mathf.Clamp01(c.a) * 255f));

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        /// <summary>In pixels from the rect's lower left corner; Create takes it as a fraction of the rect.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// Extrude and meshType are dropped and no sprite mesh is built, whereas Unity builds the
        /// sprite's mesh from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, border = border, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture ? texture.name : "" };
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    /// <summary>A shader and the property values set on it; the stand-in's shaders have every property.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; name = ""; }

        public string text { get; }
    }

    /// <summary>The stand-in's asset bundles are zip archives of asset files (PNG/JPEG images as Texture2D, prefabs as
    /// GameObject, materials as Material, other files as TextAsset), looked up by path; data that is not such an archive
    /// is no bundle, as Unity returns null. Files under "dependencies/" are what Unity packs in implicitly (a prefab's
    /// materials): a prefab's references find them, GetAllAssetNames does not list them.</summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Object> loaded = new List<Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var bundle = new AssetBundle { name = "" };
                using (var archive = new System.IO.Compression.ZipArchive(new MemoryStream(binary), System.IO.Compression.ZipArchiveMode.Read))
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (var stream = entry.Open())
                        using (var copy = new MemoryStream())
                        {
                            stream.CopyTo(copy);
                            bundle.entries[entry.FullName] = copy.ToArray();
                        }
                    }
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
        }

        /// <summary>The assets' paths in the bundle, lower case as Unity gives them.</summary>
        public string[] GetAllAssetNames()
        {
            var names = new List<string>();
            foreach (var path in entries.Keys)
                if (!path.StartsWith(Dependencies, StringComparison.OrdinalIgnoreCase)) names.Add(path.ToLowerInvariant());
            return names.ToArray();
        }

        /// <summary>The asset by its path in the bundle, with or without its extension (or by its file name).</summary>
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        private const string Dependencies = "dependencies/";

        private Object LoadAsset(string name, Type type)
        {
            foreach (var pair in entries)
            {
                var path = pair.Key;
                var withoutExtension = Path.ChangeExtension(path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? Path.ChangeExtension(path, null) : path, null);
                if (!string.Equals(path, name, StringComparison.OrdinalIgnoreCase) && !string.Equals(withoutExtension, name, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(Path.GetFileNameWithoutExtension(path), name, StringComparison.OrdinalIgnoreCase)) continue;
                // Every call builds a new object, so loading one path twice gives two distinct
                // assets, whereas Unity returns the asset it has already loaded.
                Object asset;
                var extension = Path.GetExtension(path).ToLowerInvariant();
                if (path.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
                    asset = Resources.LoadPrefab(System.Text.Encoding.UTF8.GetString(pair.Value), path,
                        (reference, referenceType) => LoadAsset(Dependencies + reference, referenceType) ?? Resources.Load(reference, referenceType));
                else if (path.EndsWith(".mat.json", StringComparison.OrdinalIgnoreCase))
                    asset = new Material(Shader.Find((string)JsonUtility.Parse(System.Text.Encoding.UTF8.GetString(pair.Value))["shader"]));
                else if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(pair.Value);
                    asset = texture;
                }
                else asset = new TextAsset(System.Text.Encoding.UTF8.GetString(pair.Value));
                asset.name = Path.GetFileNameWithoutExtension(path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 5) : path);
                if (!type.IsInstanceOfType(asset)) continue;
                loaded.Add(asset);
                return asset;
            }
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var asset in loaded) Destroy(asset);
            loaded.Clear();
            entries.Clear();
            Destroy(this);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        /// <summary>A copy of the source's shader and values, as Unity's copy constructor (and Instantiate) makes.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
            name = source.name;
        }

        private T Get<T>(string name, T fallback) => properties.TryGetValue(name, out var value) && value is T typed ? typed : fallback;

        /// <summary>
        /// Every name counts as a property here, whereas Unity answers from the shader's declared
        /// properties.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.black);
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        /// <summary>No keyword is ever enabled in the stand-in.</summary>
        public void DisableKeyword(string keyword) { }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => Get("_MainTex_ST_Offset", Vector2.zero); set => properties["_MainTex_ST_Offset"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST_Scale", Vector2.one); set => properties["_MainTex_ST_Scale"] = value; }
    }
}
