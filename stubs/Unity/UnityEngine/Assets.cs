// Stand-in for Unity's asset types: textures hold their pixels in memory; PNG/JPEG encoding and
// decoding is handed on to StbImageSharp / StbImageWriteSharp. Rendering is not rebuilt.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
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

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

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
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            if (data.Length < width * height * channels) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[i * channels], data[i * channels + 1], data[i * channels + 2], channels == 4 ? data[i * channels + 3] : (byte)255);
        }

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

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, border = border, name = texture ? texture.name : "" };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }
}
