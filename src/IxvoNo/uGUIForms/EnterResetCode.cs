/*
 * Runs the password-reset step that follows a reset request: the user types the emailed code and a
 * new password twice. Local checks run first, then the reset is confirmed with the server and the
 * user is logged in with the new password. Only after both succeed does it call onConfirmed and
 * tell the button callbacks that another form opens. Each frame, Update enables the accept button
 * only while all three fields hold text and lets the Return key press it. Server errors either
 * mark the code field or open an error popup.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Root;
using IxvoNo.Utility;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.uGUIForms.Controls;

namespace IxvoNo.uGUIForms
{
    public class EnterResetCode : BasePopup<OneColumnPopup>
	{
        /// <summary>
        /// A new password shorter than this fails validation, and the password field's title then
        /// shows this number.
        /// </summary>
        const int MinPasswordLength = 8;

        Accept yesButton;
        Cancel noButton;
        BigHeader header;

        DialogueText info;

        TitledInput code, newPassword, confirmPassword;
        LinkButton resendButton;

        string email;
        Action onConfirmed;
        Action<string> onResend;

        public IPromise Initialize(string email, Action onConfirmed, Action<string> onResend, Action<ButtonProcessResultCallbacks> onCancel)
        {
            this.email = email;
            this.onConfirmed = onConfirmed;
            this.onResend = onResend;

            CreateLayout();
            Layout.background.color = Color.white;

            AddFloatingLogo(Anchor.UpperCenter).Initialize(Root.Root.ClientConfig.brandLogoTexture);

            header = InstantiateControl<BigHeader>(Layout.panel.transform);
            header.Initialize(null);
            header.SetLabel(LocalizationKey.OneCodeEnterPinTitle);

            info = InstantiateControl<DialogueText>(Layout.panel.transform);
            info.SetLabel(LocalizationKey.OneCodeEnterPinTxt, email);

            code = InstantiateControl<TitledInput>(Layout.panel.transform);
            // The second callback clears the warnings on all three fields, so marks from an
            // earlier failed attempt go away once the input reports through it.
            code.Initialize(s => { }, s => ResetControls());
            code.SetLabel(LocalizationKey.OneCodeEnterPinLabel);

            newPassword = InstantiateControl<TitledInput>(Layout.panel.transform);
            newPassword.Initialize(s => { }, s => ResetControls(), null, InputField.ContentType.Password);
            newPassword.SetLabel(LocalizationKey.OneCodeEnterPasswordLabel);

            confirmPassword = InstantiateControl<TitledInput>(Layout.panel.transform);
            confirmPassword.Initialize(s => { }, s => ResetControls(), null, InputField.ContentType.Password);
            confirmPassword.SetLabel(LocalizationKey.PasswordConfirmLabel);

            resendButton = InstantiateControl<LinkButton>(Layout.panel.transform);
            // Resend passes the email stored by Initialize, not text from any field.
            resendButton.Initialize(() => onResend(this.email));
            resendButton.SetLabel(LocalizationKey.OneCodeResendCode);

            yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
            yesButton.Initialize(OnConfirm);

            noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
            noButton.Initialize(onCancel);

            // All setup above is synchronous, so an already-resolved promise is returned.
            return new Deferred().Resolve();
        }

        void OnConfirm(ButtonProcessResultCallbacks callbacks)
        {
            // ValidateInputs has already marked the bad fields, so the form only needs to stay
            // open.
            if (!ValidateInputs())
            {
                callbacks.ProcessedAndReturnToThisForm();
                return;
            }

            // Read once into a local so the reset request and the login that follows use the same
            // password, even if the field is edited while the requests run.
            string chosenPassword = newPassword.input.text;
            Root.Root.Data.Users.ConfirmResetPassword(email, code.input.text, chosenPassword).Done(loginResult =>
            {
                // Login runs only after the reset succeeds, using the result of the reset request.
                Root.Root.Profile.Authentication.CompleteResetPasswordLogin(email, chosenPassword, loginResult).Done(() =>
                {
                    onConfirmed();

                    callbacks.ProcessedAndOpenAnotherForm();
                }).Fail(ex =>
                {
                    // The callback can arrive after the form's Unity object is destroyed, which
                    // then compares equal to false, so nothing touches its controls.
                    if (this == false) return;

                    OnException(ex);
                    callbacks.ProcessedAndReturnToThisForm();
                });
            }).Fail(ex => 
            { 
                if (this == false) return;

                OnException(ex);
                callbacks.ProcessedAndReturnToThisForm();
            });
        }

        bool ValidateInputs()
        {
            // Earlier warnings are cleared first, so only the current failures are shown.
            ResetControls();

            var result = true;
			if (string.IsNullOrEmpty(code.input.text))
			{
                code.SetTitle(LocalizationKey.OneCodeEnterPinLabel);
                code.SetWarning(true);
                result = false;
			}

			// With code "" and password "abc", both the code and the min-length warnings show, and
			// the match check is skipped because of the else. With "abcdefgh" against "abcdefgx",
			// only the confirm field gets the mismatch warning.
			if (newPassword.input.text.Length < MinPasswordLength)
			{
                newPassword.SetTitle(LocalizationKey.PasswordMinLength, MinPasswordLength);
                newPassword.SetWarning(true);
                result = false;
			}
			else if (newPassword.input.text != confirmPassword.input.text)
			{
                confirmPassword.SetTitle(LocalizationKey.PasswordsDoNotMatch);
                confirmPassword.SetWarning(true);
                result = false;
            }

            return result;
		}

        void OnException(Exception ex)
        {
            // Re-evaluates the accept button from the current field text before the error is
            // shown.
            EnableDisableControls();

            // A NotFoundException is shown inline as a wrong code on the code field, with no
            // popup; any other exception goes to the shared error popup.
            if (ex is NotFoundException)
            {
                code.SetTitle(LocalizationKey.OneCodeWrongPin);
                code.SetWarning(true);
                return;
            }

            Core_old.GetUIRoot().ShowErrorPopup(ex);
        }

        private void Update()
        {
            EnableDisableControls();

            // The button state is refreshed earlier in the same frame, so Return only fires the
            // click while all three fields are filled.
            if (yesButton != null && yesButton.button.interactable && Input.GetKeyDown(KeyCode.Return))
                yesButton.button.onClick.Invoke(); 
        }

        void EnableDisableControls()
        {
            if (yesButton == null) return;

            // Only emptiness is checked here; length and match rules are left to ValidateInputs
            // when the button is pressed.
            var areInputsNotEmpty = !string.IsNullOrEmpty(code.input.text)
                && !string.IsNullOrEmpty(newPassword.input.text)
                && !string.IsNullOrEmpty(confirmPassword.input.text);

            yesButton.button.interactable = areInputsNotEmpty;
        }

        /// <summary>
        /// Restores each field's default title and clears its warning.
        /// </summary>
        void ResetControls()
        {
            code.SetTitle(LocalizationKey.OneCodeEnterPinLabel);
            code.SetWarning(false);

            newPassword.SetTitle(LocalizationKey.OneCodeEnterPasswordLabel);
            newPassword.SetWarning(false);

			confirmPassword.SetTitle(LocalizationKey.PasswordConfirmLabel);
            confirmPassword.SetWarning(false);
        }
	}
}
