/*
 * A one-button message: it logs the key and builds the formatted text, then adds a DottedButton
 * labelled OK that runs onOK. It returns an already-resolved promise.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	public class MessageOK : MessageBase
	{
		public IPromise Initialize(LocalizationKey text, System.Action<Utility.ButtonProcessResultCallbacks> onOK, params object[] args)
		{
			Debug.Log("message (OK): " + text);
			InitializeNew(text, args);
			DottedButton button = InstantiateControl<DottedButton>(Layout.panel.transform);
			button.Initialize(onOK);
			button.SetLabel(LocalizationKey.LC_OK);
			return new Deferred().Resolve();
		}
	}
}
