/*
 * Two scene helpers: picking the banner of a multi-banner product that best faces the camera, and
 * sizing a new artboard element from an uploaded texture. Neither keeps any state.
 */
using IxvoNo.Common.Serialization;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.DTS.Products;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    public static class Helpers
    {
        public static int GetBestBannerIndex(ProductControllerOptionBannerMulti banner)
        {
            var currentPosition = Root.Root.CameraController.Mover.GetCurrentPosition();
            // The start value is the lowest finite float, so the first banner with a non-null dot
            // product always wins. Later banners replace it only when strictly greater, so ties
            // keep the lower index. With no banners, or only null results, index 0 is returned.
            float maxDotProduct = float.MinValue;
            int bestIndex = 0;
            for (int i = 0; i < banner.BannersCount; i++)
            {
                float? dotProduct = banner.DotProductFromBannerNormalToPosition(i, currentPosition);
                if (dotProduct != null && (dotProduct > maxDotProduct))
                {
                    maxDotProduct = dotProduct.Value;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        public static ArtboardElement ToArtboardElement(GuidSerializable localUploadedTextureID, Texture2D texture)
        {
            float aspectRatio = (float) texture.width / texture.height;
            Vector2 size;

            // The longer side gets the full default size. For example, a 200x100 texture gives a
            // ratio of 2 and a size of default*(1, 0.5), while a 100x200 one gives default*(0.5,
            // 1). A square image takes the else branch and gets (1, 1).
            if (aspectRatio > 1)
            {
                size = Defaults.ImageEditorSpriteSizeInit * new Vector2(1, 1 / aspectRatio);
            }
            else
            {
                size = Defaults.ImageEditorSpriteSizeInit * new Vector2(1 * aspectRatio, 1);
            }
            
            return new ArtboardElement(localUploadedTextureID, size);
        }
    }
}
