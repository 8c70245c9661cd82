/*
 * A button with a localized title. Clicks go to the callback passed to Initialize, and SetWarning
 * switches the title between warning and normal styling.
 */
using System;
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Utility;
using TMPro;
using UnityEngine.UI;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms.Controls
{
    public class TitledButton : Base
    {
        public TMP_Text title;
        public TMP_Text buttonLabel;
        public Button button;
        public Color normalColor;
        public Color warningColor;

        /// <summary>
        /// The button's own label, not the title, serves as the base class's main label.
        /// </summary>
        protected override TMP_Text MainTextLabel { get { return buttonLabel; } }

        public void Initialize(Action onClick)
        {
            button.onClick.AddListener(() => { onClick(); });
        }

        public void SetTitle(LocalizationKey titleKey)
        {
            Localize(title, titleKey);
        }

        public void SetWarning(bool state)
        {
            title.fontStyle = state ? FontStyles.Bold : FontStyles.Normal;
            title.color = state ? warningColor : normalColor;
        }
    }
}
