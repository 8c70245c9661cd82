// A banner's live artboard image: the background with the artboard elements drawn over it (by the camera controller's combiner), cut to the artboard's frame shape.
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using UnityEngine;

namespace BelnoMex.ImageTools
{
    public class ImageCombiner
    {
        public enum Mode
        {
            Common
        }

        /// <summary>The visible outline of a non-rectangular artboard: a convex polygon in UV space (0..1).</summary>
        public class ArtboardFrameShape
        {
            private readonly Vector2[] uvHull;

            public ArtboardFrameShape(Vector2[] uvHull)
            {
                this.uvHull = uvHull;
            }

            /// <summary>
            /// The test works for either winding: the first edge with a non-zero cross product
            /// fixes the sign, and an edge on the other side means outside. Points on an edge's
            /// line are skipped, so the boundary counts as inside, and an empty hull contains every
            /// point. Example: for the square (0,0),(1,0),(1,1),(0,1), the point (0.5,0.5) gives a
            /// cross of 0.5 on every edge.
            /// </summary>
            public bool Contains(Vector2 uv)
            {
                float sign = 0f;
                for (int i = 0; i < uvHull.Length; i++)
                {
                    Vector2 a = uvHull[i], b = uvHull[(i + 1) % uvHull.Length];
                    float cross = (b.x - a.x) * (uv.y - a.y) - (b.y - a.y) * (uv.x - a.x);
                    if (cross == 0f) continue;
                    if (sign == 0f) sign = Mathf.Sign(cross);
                    else if (Mathf.Sign(cross) != sign) return false;
                }
                return true;
            }
        }

        /// <summary>How much of the colour stays outside the frame while the artboard is being edited (so the user sees the frame).</summary>
        private const float OutsideFrameAlphaWhileEditing = 0.35f;

        private readonly IData dtsProgram;
        private readonly Texture backgroundTexture;
        private readonly RenderConfig renderConfig;
        private bool destroyed;

        public Texture2D CombinedImage { get; private set; }

        public ImageCombiner(IData dtsProgram, Texture backgroundTexture, RenderConfig renderConfig, Vector2Int resolution, Mode mode)
        {
            this.dtsProgram = dtsProgram;
            this.backgroundTexture = backgroundTexture;
            this.renderConfig = renderConfig;
            // A zero size is raised to 1 so the texture can still be created.
            CombinedImage = new Texture2D(Mathf.Max(1, resolution.x), Mathf.Max(1, resolution.y), TextureFormat.RGBA32, false);
            CombinedImage.SetPixels32(Background());
            CombinedImage.Apply();
        }

        /// <summary>Redraws the image with the given elements; outside the frame shape it is cleared (dimmed while editing).</summary>
        public IPromise Update(List<ArtboardElement> elements, bool editorActive, ArtboardFrameShape frameShape)
        {
            var result = new Deferred();
            // Each update draws onto a fresh copy of the background, so elements removed since the
            // last update disappear.
            var canvas = new Texture2D(CombinedImage.width, CombinedImage.height, TextureFormat.RGBA32, false);
            canvas.SetPixels32(Background());

            IxvoNo.CameraController.ImageCombiner.Once(dtsProgram, renderConfig, canvas, elements).Done(combined =>
            {
                // The combiner hands back its own texture, so the canvas is freed here and also on
                // failure.
                Object.Destroy(canvas);
                // Destroy or ConvertToTexture2DAndDestroy ran while combining. The result is
                // dropped, and the promise still resolves.
                if (destroyed)
                {
                    Object.Destroy(combined);
                    result.Resolve();
                    return;
                }

                var pixels = combined.GetPixels32();
                Object.Destroy(combined);
                if (frameShape != null)
                    CutToFrame(pixels, CombinedImage.width, CombinedImage.height, frameShape, editorActive);
                CombinedImage.SetPixels32(pixels);
                CombinedImage.Apply();
                result.Resolve();
            }).Fail(ex =>
            {
                Object.Destroy(canvas);
                result.Reject(ex);
            });
            return result;
        }

        public void Destroy()
        {
            destroyed = true;
            if (CombinedImage) Object.Destroy(CombinedImage);
            CombinedImage = null;
        }

        /// <summary>Hands over the image (opaque unless keepTransparency); the combiner is done after this.</summary>
        public Texture2D ConvertToTexture2DAndDestroy(bool keepTransparency)
        {
            var image = CombinedImage;
            CombinedImage = null;
            // This marks the combiner done, so a pending Update won't write into the image the
            // caller now owns.
            destroyed = true;
            if (image && !keepTransparency)
            {
                var pixels = image.GetPixels32();
                // Alpha is forced opaque, including pixels that CutToFrame cleared.
                for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255;
                image.SetPixels32(pixels);
                image.Apply();
            }
            return image;
        }

        /// <summary>The background scaled (nearest pixel) to the image's size; transparent when there is no readable background.</summary>
        private Color32[] Background()
        {
            int width = CombinedImage.width, height = CombinedImage.height;
            var pixels = new Color32[width * height];
            // A background that is not a Texture2D, is not readable, or is empty gives transparent
            // black.
            if (!(backgroundTexture is Texture2D source) || !source.isReadable || source.width <= 0 || source.height <= 0)
                return pixels;

            var sourcePixels = source.GetPixels32();
            // This is an integer nearest-pixel mapping, multiplying before dividing so indices
            // stay inside the source. Example: a 200-wide source drawn into 100 pixels reads x=50
            // from source column 100.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = sourcePixels[(y * source.height / height) * source.width + x * source.width / width];
            return pixels;
        }

        private static void CutToFrame(Color32[] pixels, int width, int height, ArtboardFrameShape frameShape, bool editorActive)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // The test uses the pixel's centre: x=0 of a width of 100 is u=0.005.
                    if (frameShape.Contains(new Vector2((x + 0.5f) / width, (y + 0.5f) / height))) continue;
                    int i = y * width + x;
                    // While editing, alpha is scaled (200 becomes 70); otherwise the pixel is made
                    // fully transparent.
                    pixels[i].a = editorActive ? (byte)(pixels[i].a * OutsideFrameAlphaWhileEditing) : (byte)0;
                }
        }
    }
}
