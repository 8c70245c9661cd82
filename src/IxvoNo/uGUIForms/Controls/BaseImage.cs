/*
 * Shows either a picture or a placeholder text inside a bordered, optionally clickable frame.
 * Initialize makes the control editable only when a click handler is given, registers that
 * handler, and then sets the picture. Editable mode enables the button, shows the border and
 * insets the image. When the picture is null, the raw image hides and the text shows only if the
 * control is editable. When a picture is set, the text hides.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
    public abstract class BaseImage : Base
    {
        public Image        border;
        public RectTransform imageContainer;
        public RawImage     rawImage;
        public TMP_Text     imageText;
        public Button       button;
        
        /// <summary>
        /// Read by SetSprite and SetTexture to decide whether to show the placeholder text when no
        /// picture is given.
        /// </summary>
        protected bool editable;

        protected override TMP_Text MainTextLabel => imageText;

        protected void Initialize(Texture2D texture, Action onClick)
        {
            // Must run before SetTexture, because SetTexture reads editable for the empty-picture
            // case.
            SetEditable(onClick != null);
            
            if (onClick != null)
            {
                // Each call adds another listener and never removes earlier ones.
                button.onClick.AddListener(() =>
                {
                    onClick();
                });
            }

            SetTexture(texture);
        }

        protected void Initialize(Sprite sprite, Action onClick)
        {
            SetEditable(onClick != null);
            
            if (onClick != null)
            {
                button.onClick.AddListener(() =>
                {
                    onClick();
                });
            }

            SetSprite(sprite);
        }

        public void SetImage(Texture2D texture)
        {
            SetTexture(texture);
        }

        public void SetSprite(Sprite sprite)
        {
            if (!sprite)
            {
                imageText.gameObject.SetActive(editable);
                rawImage.gameObject.SetActive(false);
                return;
            }

            imageText.gameObject.SetActive(false);
            rawImage.gameObject.SetActive(true);
            rawImage.SetSprite(sprite);
        }
        
        public void SetTexture(Texture texture)
        {
            if (!texture)
            {
                imageText.gameObject.SetActive(editable);
                rawImage.gameObject.SetActive(false);
                
                return;
            }
            
            imageText.gameObject.SetActive(false);
            rawImage.gameObject.SetActive(true);

            rawImage.SetTexture(texture);
        }

        protected void SetEditable(bool state)
        {
            editable = state;

            button.enabled = editable;
            // Shows the text whenever the control is editable. A later SetTexture or SetSprite
            // with a picture hides it again.
            imageText.gameObject.SetActive(state);
            
            SetBorder(editable);
        }

        public void SetBorder(bool state)
        {
            border.gameObject.SetActive(state);

            // With the border on, the lower-left corner moves in by 20 units and the upper-right
            // corner by -20, so the container shrinks 40 units on each axis. With the border off,
            // both offsets return to 0.
            var offset = state ? 20 : 0;
            imageContainer.offsetMin = new Vector2(offset, offset);
            imageContainer.offsetMax = new Vector2(-offset, -offset);
        }
    }
}
