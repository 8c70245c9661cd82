/*
 * A button showing a color swatch. Initialize sets the swatch color and adds a click listener, and
 * SetValue can later repaint the swatch without touching the listener.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    public class ProductOptionColor : Base {
        //== CSVARS & ACCESSORS =============================
        public Button Button;
        public TMP_Text ButtonText;
        public Image ColorIndicator;

        protected override TMP_Text MainTextLabel => ButtonText;

        //== METHODS ======================================
        public void Initialize(Color currentValue, Action onClick) {
            SetValue(currentValue);
            Button.onClick.AddListener(() => { onClick(); });
        }

        public void SetValue(Color value) {
            ColorIndicator.color = value;
        }
    }
}
