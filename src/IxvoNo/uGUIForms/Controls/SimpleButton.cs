/*
 * Text button whose click handler runs once, after which further clicks are ignored until the
 * handler runs the completion action it receives. Each Initialize overload sets the label (blank,
 * from a localization key, or from a key keeper) and then wires the click.
 */
using System;
using UnityEngine.UI;
using TMPro;
using IxvoNo.Utility;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.uGUIForms.Controls
{
    public class SimpleButton : Base 
    {
        bool sendOnClick = true;
        
        public TMP_Text buttonLabel1;
        public Button button;

        protected override TMP_Text MainTextLabel => buttonLabel1;

        public virtual void Initialize(Action<ButtonProcessResultCallbacks> onClick)
        {
            SetCustomText(buttonLabel1, string.Empty);
            applyOnClick(onClick);
        }
        
        public virtual void Initialize(LocalizationKey buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
        {
            SetLabel(buttonLabelText);
            applyOnClick(onClick);
        }

        public virtual void Initialize(LocalizationKeyKeeper buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
        {
            SetLabel(buttonLabelText);
            applyOnClick(onClick);
        }

        /// <summary>
        /// A null handler adds no listener and leaves the button non-interactable; listeners from
        /// earlier calls are not removed.
        /// </summary>
        void applyOnClick(Action<ButtonProcessResultCallbacks> onClick)
        {
            if (onClick != null)
            {
                button.onClick.AddListener(() =>
                {
                    if (sendOnClick)
                    {
                        sendOnClick = false;
                        // sendOnClick goes back to true only when this action runs.
                        var buttonProcessResultCallbacks = new ButtonProcessResultCallbacks(() => { sendOnClick = true; });
                        onClick(buttonProcessResultCallbacks);
                    }
                });
            }

            SetEnabledState(onClick != null);
        }

        public void SetEnabledState(bool isEnabled)
        {
            button.interactable = isEnabled;
        }
    }
}
