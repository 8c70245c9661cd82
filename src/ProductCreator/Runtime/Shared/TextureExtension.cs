/*
 * Copies a texture through a temporary render texture into a new Texture2D the CPU can read, then
 * returns it encoded as PNG bytes. Because the GPU does the copy, pixels can be read even when the
 * source's own data isn't CPU-readable.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared
{
    public static class TextureExtension
    {
        public static byte[] ReadCompressedAndEncodeToPNG(this Texture2D source)
        {
            var intermediateRenderTexture = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

            Graphics.Blit(source, intermediateRenderTexture);

            // ReadPixels reads from RenderTexture.active, so the previous active target is saved
            // here and restored after the read.
            var previousRenderTexture = RenderTexture.active;
            RenderTexture.active = intermediateRenderTexture;

            Texture2D readableTexture = new Texture2D(source.width, source.height);
            readableTexture.ReadPixels(new Rect(0, 0, intermediateRenderTexture.width, intermediateRenderTexture.height), 0, 0);
            readableTexture.Apply();
            byte[] bytes = readableTexture.EncodeToPNG();
            UnityEngine.Object.DestroyImmediate(readableTexture);

            RenderTexture.active = previousRenderTexture;
            RenderTexture.ReleaseTemporary(intermediateRenderTexture);

            return bytes;
        }
    }
}
