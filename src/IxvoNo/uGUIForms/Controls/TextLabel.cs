/*
 * A text label that can optionally respond to clicks through a hidden button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class TextLabel : Base
    {
        public TMP_Text LabelText;
        public Button LabelHiddenButton;

        protected override TMP_Text MainTextLabel { get { return LabelText; } }

        public void Initialize(Action onButtonClick)
        {
            if (onButtonClick != null)
            {
                LabelHiddenButton.onClick.AddListener(() =>
                {
                    onButtonClick();
                });
            }

            // With no callback, the button component is disabled, so the label ignores clicks.
            LabelHiddenButton.enabled = (onButtonClick != null);
        }

    }
}
