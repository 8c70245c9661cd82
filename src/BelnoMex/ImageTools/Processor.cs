/*
 * Rescales a texture into a CPU-readable Texture2D: Process clamps the target size, blits the
 * input into a temporary render texture, reads it back through ToTexture2D and then releases the
 * temporary.
 */
using UnityEngine;

namespace BelnoMex.ImageTools
{
    public class Processor : MonoBehaviour
    {
        const int minTextureResolution = 16;
        const int maxTextureResolution = 2048;

        public static Texture2D Process(Texture input, ProcessTask task)
        {
            // Each side is rounded, then clamped to 16..2048; for example, a target of 4000 x 10.4
            // gives 2048 x 16.
            int w = Mathf.Clamp(Mathf.RoundToInt(task.targetResolution.x), minTextureResolution, maxTextureResolution);
            int h = Mathf.Clamp(Mathf.RoundToInt(task.targetResolution.y), minTextureResolution, maxTextureResolution);

            RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(input, rt);

            Texture2D output = ToTexture2D(rt, task.withTransparency);

            RenderTexture.ReleaseTemporary(rt);

            return output;
        }

        public static Texture2D ToTexture2D(RenderTexture rTex, bool withTransparency)
        {
            TextureFormat format = withTransparency ? TextureFormat.ARGB32 : TextureFormat.RGB24;

            Texture2D dest = new Texture2D(rTex.width, rTex.height, format, false);

            RenderTexture oldRT = RenderTexture.active;

            // ReadPixels copies from the active render texture, so this one is swapped in and the
            // previous one is put back afterwards; RGB24 drops alpha.
            RenderTexture.active = rTex;
            dest.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
            dest.Apply();

            RenderTexture.active = oldRT;

            return dest;
        }
    }
}
