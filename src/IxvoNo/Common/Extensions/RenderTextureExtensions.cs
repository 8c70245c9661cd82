/*
 * Copies a render texture's pixels into a new RGBA32 texture without mipmaps. It makes the render
 * texture the active one so ReadPixels reads from it, then restores the texture that was active
 * before.
 */
using UnityEngine;

namespace IxvoNo.Common.Extensions
{
    public static class RenderTextureExtensions
    {
        /// <summary>Reads what the render texture holds into a new texture of its size.</summary>
        public static Texture2D RenderTextureToTexture2D(this RenderTexture renderTexture, bool apply)
        {
            var previous = RenderTexture.active;
            RenderTexture.active = renderTexture;
            var texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false);
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            // Without Apply the pixels are only in the texture's CPU copy and are not yet uploaded
            // for rendering.
            if (apply) texture.Apply();
            RenderTexture.active = previous;
            return texture;
        }
    }
}
