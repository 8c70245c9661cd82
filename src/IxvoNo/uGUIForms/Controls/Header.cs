/*
 * Title bar control whose title is the base class's main text, with an optional minimize callback
 * attached to a button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class Header : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text title;
        public Button minimizeButton;

        protected override TMP_Text MainTextLabel => title;

        public void Initialize(Action onMinimize = null) {
            // The button is hidden before either branch runs; a given callback is only attached to
            // its click event.
            minimizeButton.gameObject.SetActive(false);

            if (onMinimize != null) {
                minimizeButton.onClick.AddListener(() => { onMinimize(); });
            } else
                minimizeButton.gameObject.SetActive(false);
        }
    }
}
