/*
 * Shows a logo texture in a raw image and returns the size of that image's screen rectangle, as
 * computed by the GetScreenRect extension; it exposes no text label to the base class.
 */
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine.EventSystems;
using TMPro;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls {
    public class FloatingLogo : Base {
        protected override TMP_Text MainTextLabel => null;

        public RawImage image;

        public void Initialize(Texture texture) {
            SetTexture(texture);
        }

        public void SetTexture(Texture texture) {
            image.SetTexture(texture);
        }

        public Vector2 GetCurrentLogoScreenSize() {
            return image.rectTransform.GetScreenRect().size;
        }
    }
}
