/*
 * A message form holds a text input and a Send button. The input's change callback keeps the
 * latest text in a local variable, and Send passes that text to Data.Messages.Send before calling
 * onMessageSend. A round Cancel button hands closing to onClose, and Initialize returns an already
 * resolved promise.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using IxvoNo.Utility;
using IxvoNo.uGUIForms;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;
using UnityEngine.UI;


namespace IxvoNo.uGUIForms
{
	public class MailBox : BasePopup<OneColumnPopup>
	{
		public IPromise Initialize(Action<ButtonProcessResultCallbacks> onMessageSend, Action<ButtonProcessResultCallbacks> onClose)
		{
			CreateLayout();
			// Captured by both lambdas, so Send uses whatever text the input last reported; if the
			// input never reports a change, an empty string is sent.
			var messageText = string.Empty;
			var input = InstantiateControl<TitledInput>(Layout.panel.transform);
            input.Initialize(value =>
                {
                    messageText = value;
                }, 
                null, null,
                InputField.ContentType.Standard,
                TouchScreenKeyboardType.Default);
            input.SetLabel(LocalizationKey._68_102_message_text);

            var sendButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            sendButton.Initialize(callbacks =>
            {
                GuidSerializable id = Root.Root.Profile.CurrentUserInfo.Value.id;
                // A new Guid is created on every click, and the only Guid in the array is the
                // current user's id, taken from CurrentUserInfo.
                Root.Root.Data.Messages.Send(Guid.NewGuid(),new Guid[]{(Guid)id},messageText);
                onMessageSend(callbacks);
            });
            sendButton.SetLabel(LocalizationKey._67_101_send);

            AddRoundButton<Cancel>(Anchor.LowerLeft).Initialize(onClose);

            return new Deferred().Resolve();
        }
	}
}
