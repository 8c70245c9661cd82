/*
 * Wraps a uGUI Button so that, after one press, further presses are ignored until the press
 * handler reports it has finished. Initialize adds a click listener guarded by a local flag, and
 * the flag is set again only when the action handed into ButtonProcessResultCallbacks runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.uGUIForms;
using IxvoNo.Localization;
using IxvoNo.UI.Forms;
using IxvoNo.Utility;
using IxvoNo.Common.Extensions;
using IxvoNo.Root;

using IxvoNo.Data.Enums;

namespace IxvoNo.UI.Controls
{
    public abstract class ButtonIxvoNo : Base
    {
		[SerializeField] private Button button;

		
		public static ButtonIxvoNo CreateRestartFloat(Transform parent, Anchor anchor)
		{
			return Create<ButtonIxvoNoRestartFloat>(parent, anchor);
		}
		
		public ButtonIxvoNo Initialize(Action<ButtonProcessResultCallbacks> onButtonPressed)
        {
            // Captured by the closure, so each Initialize call gets its own gate.
            var localSendPressSignals = true;
            
            button.onClick.AddListener( () =>
            {
                if (localSendPressSignals && onButtonPressed != null)
                {
                    // Closes the gate before calling the handler; presses stay ignored until the
                    // action given to ButtonProcessResultCallbacks runs, and stay ignored for good
                    // if it never runs.
                    localSendPressSignals = false;
                    
                    var callbacks = new ButtonProcessResultCallbacks( () =>
                    {
                        localSendPressSignals = true;
                    });
                    
                    onButtonPressed(callbacks);
                }
            });

            return this;
        }
    }
}
