/*
 * Base for round buttons that block repeated clicks and can show a busy state. Initialize wires
 * the click so the handler runs once and further clicks are ignored until the completion action it
 * receives runs. IsBusy disables the button and toggles a busy animation that is created on first
 * use.
 */
using System;
using IxvoNo.Utility;
using UnityExtensions.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace IxvoNo.uGUIForms.Controls
{
    public abstract class RoundButton : Base
    {
        /// <summary>
        /// False while a click is being processed; only the action handed to the click handler sets
        /// it back to true.
        /// </summary>
        bool sendOnClick = true;
        public Button button;

        BusyAnimation busyAnimation;

        bool isBusy;
        public virtual bool IsBusy
        {
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                button.interactable = !isBusy;
                // The animation is created the first time IsBusy actually changes, and is centered
                // on the button.
                if (busyAnimation == null)
                {
                    busyAnimation = InstantiateControl<BusyAnimation>(transform);
                    busyAnimation.GetComponent<RectTransform>().SetAnchor(Anchor.MiddleCenter, 0.0f);
                }
                busyAnimation.SetActive(isBusy);
            }
        }

        protected override TMP_Text MainTextLabel => null;

        public virtual void Initialize(Action<ButtonProcessResultCallbacks> onClick)
        {
            if (onClick != null)
            {
                button.onClick.AddListener(() =>
                {
                    if (sendOnClick)
                    {
                        sendOnClick = false;
                        // sendOnClick returns to true only when this action runs, so whether later
                        // clicks get through depends on how the handler uses the callbacks object.
                        var buttonProcessResultCallbacks = new ButtonProcessResultCallbacks(() => { sendOnClick = true; });
                        onClick(buttonProcessResultCallbacks);
                    }
                });
            }
        }
    }
}
