/*
 * Keeps the AspectRatioFitter's ratio equal to the sprite rect's width divided by its height,
 * checking every frame in play mode and edit mode. For example, a 200 by 100 sprite gives a ratio
 * of 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.Utility
{

    [RequireComponent(typeof(AspectRatioFitter))]
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    public class AspectFitterValueFromSprite : MonoBehaviour
    {
        private Image image;
        private AspectRatioFitter aspectRatioFitter;
        private Sprite lastKnownSprite;

        void Start()
        {
            image = GetComponent<Image>();
            aspectRatioFitter = GetComponent<AspectRatioFitter>();
        }

        void Update()
        {
            if (image.sprite)
            {
                // The ratio is recomputed only when the sprite differs from the one seen last
                // frame.
                if (image.sprite != lastKnownSprite)
                {
                    lastKnownSprite = image.sprite;
                    var imgRect = lastKnownSprite.rect;
                    gameObject.SetActive(false);
                    aspectRatioFitter.aspectRatio = imgRect.width / imgRect.height;
                    gameObject.SetActive(true);
                }
            }
            else
            {
                // With no sprite the ratio falls back to 1. Since lastKnownSprite stays null, this
                // branch runs again on every frame while the sprite is empty.
                lastKnownSprite = null;
                gameObject.SetActive(false);
                aspectRatioFitter.aspectRatio = 1f;
                gameObject.SetActive(true);
            }
        }
    }
}
