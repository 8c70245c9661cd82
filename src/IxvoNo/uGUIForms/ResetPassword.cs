/*
 * Builds a white popup with the brand logo, a title and an email field for requesting a password
 * reset. The accept button sends a ResetPasswordMail with a localized sender, subject and body
 * text. On success the caller's onResetPassword receives the entered address. On failure the
 * exception is logged and onNo runs with the same callbacks. Update runs every frame, enables
 * accept only while the field has text, and lets the Return key press it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class ResetPassword : BasePopup<OneColumnPopup>
    {
        private Accept yesButton;
        private Cancel noButton;
        private BigHeader header;
        private TitledInput email;

        public IPromise Initialize
        (
            string preEnteredUserLoginName,
            System.Action<string, ButtonProcessResultCallbacks> onResetPassword,
            System.Action<ButtonProcessResultCallbacks> onNo)
        {
            CreateLayout();
            Layout.background.color = Color.white;

            FloatingLogo floatingLogo = AddFloatingLogo(Anchor.UpperCenter);
            floatingLogo.Initialize(Root.Root.ClientConfig.brandLogoTexture); 

            header = InstantiateControl<BigHeader>(Layout.panel.transform);
            header.Initialize(null);
            header.SetLabel(LocalizationKey.ResetPasswordTitle);

            email = InstantiateControl<TitledInput>(Layout.panel.transform);
            email.Initialize(Debug.Log, null, preEnteredUserLoginName, contentType: InputField.ContentType.EmailAddress);
            email.SetLabel(LocalizationKey.AuthLoginName);
            // The placeholder text is assigned directly, not through localization.
            email.input.placeholder.GetComponent<Text>().text = "your@email.com";

            yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
            yesButton.Initialize((ButtonProcessResultCallbacks callbacks) =>
            {
                ResetPasswordMail mail = new ResetPasswordMail
                {
                    userEMail = email.input.text,
                    sender = Core_old.GetLocalization().Localize(LocalizationKey.ResetPasswordEmailSender),
                    subject = Core_old.GetLocalization().Localize(LocalizationKey.ResetPasswordEmailSubject),
                    bodyTextBefore = Core_old.GetLocalization().Localize(LocalizationKey.ResetPasswordEmailTextBefore),
                    bodyTextAfter = Core_old.GetLocalization().Localize(LocalizationKey.ResetPasswordEmailTextAfter),
                };

                // The caller's callbacks run only after the reset request settles, so a failure
                // ends the same way as pressing cancel.
                Root.Root.Data.Users.ResetPassword(mail)
                    .Done(() => onResetPassword(email.input.text, callbacks))
                    .Fail(ex =>
                    {
                        LogHelper.Collector.LogException(ex);
                        onNo(callbacks);
                    });
            });

            noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
            noButton.Initialize(onNo);

            return new Deferred().Resolve();
        }

        private void Update()
        {
            // The fields stay null until Initialize runs, and Update can be called before that.
            if (yesButton == null || email == null)
                return;

            yesButton.button.interactable = !string.IsNullOrEmpty(email.input.text);
            // Return invokes the same onClick handler as a click, and only while the button is
            // interactable, that is, while the field has text.
            if (yesButton.button.interactable && Input.GetKeyDown(KeyCode.Return))
                yesButton.button.onClick.Invoke();
        }
    }
}
