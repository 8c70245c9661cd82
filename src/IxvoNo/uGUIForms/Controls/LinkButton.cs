/*
 * A clickable text button whose label is the base class's main text. Initialize adds the given
 * action as a click listener and does not remove earlier ones.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class LinkButton : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text buttonLabel;
        public Button button;

        protected override TMP_Text MainTextLabel => buttonLabel;

        public void Initialize(Action onClick) {
            button.onClick.AddListener(() => { onClick(); });
        }
    }
}
