/*
 * A toggleable category entry whose selected state lives in the multimode button's mode. The label
 * turns white when selected and returns to its original color otherwise.
 */
using System;
using IxvoNo.uGUIForms.Overrides;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    public class ProductsListCategory : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text label;
        public MultimodeButton button;
        public Image ThumbnailPlaceholder;

        private Color normalLabelColor = Color.white;
        /// <summary>
        /// The label's original color is captured once, on the first state change, so later white
        /// overrides never replace it.
        /// </summary>
        private bool normalLabelColorCaptured;

        protected override TMP_Text MainTextLabel => label;

        public bool isOn {
            get { return button.mode == MultimodeButton.Mode.Selected; }
            set {
                button.SetMode(value ? MultimodeButton.Mode.Selected
                                   : MultimodeButton.Mode.Normal);
                ApplyLabelColor(value);
            }
        }

        private void ApplyLabelColor(bool selected) {
            if (label == null) return;
            if (!normalLabelColorCaptured) {
                normalLabelColor = label.color;
                normalLabelColorCaptured = true;
            }
            label.color = selected ? Color.white : normalLabelColor;
        }

        /// <summary>
        /// A click flips the state first and then passes the new value to onClick, so a selected
        /// entry reports false.
        /// </summary>
        public void Initialize(bool isOn, Action<bool> onClick) {
            this.isOn = isOn;

            // The placeholder is optional here and stays hidden until a sprite is set.
            if (ThumbnailPlaceholder) {
                ThumbnailPlaceholder.gameObject.SetActive(false);
            }

            button.onClick.AddListener(() => {
                this.isOn = !this.isOn;
                onClick(this.isOn);
            });
        }

        public void SetThumbnailSprite(Sprite thumbnailImage) {
            // A null sprite converts to false through Unity's object-to-bool conversion, which
            // hides the placeholder.
            ThumbnailPlaceholder.gameObject.SetActive(thumbnailImage);
            ThumbnailPlaceholder.sprite = thumbnailImage;
        }

        public void AlignTextToCenter() {
            label.alignment = TextAlignmentOptions.Center;
        }
    }
}
