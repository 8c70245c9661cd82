using UnityEngine;

namespace IxvoNo.Common.Extensions
{
    public static class Texture2DExtensions
    {
        /// <summary>A texture decoded from an image file's bytes (PNG or JPEG), named after the file.</summary>
        public static Texture2D FromBytes(string name, byte[] body)
        {
            // 2×2 is only a starting size; LoadImage resizes the texture to the image's
            // dimensions.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(body);
            texture.name = name;
            return texture;
        }

        public static byte[] ToBytesPNG(this Texture2D texture) => texture.EncodeToPNG();
    }
}
