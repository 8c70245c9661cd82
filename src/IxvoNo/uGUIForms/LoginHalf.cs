/*
 * A compact login form for a known previous user shows that user, a password field filled from the
 * saved password, and a save-password toggle that is on when a saved password exists. It uses the
 * same flow as the full form. Initialize builds the controls, watches connection state and tries
 * to log in at once. Update keeps the controls in step with Authentication.LoginInProgress, and
 * OnLogin sends lastUser.eMail with the typed password. Failures go to OnException, which marks
 * the password field, adds a reset-password button or forwards the exception.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.Core;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using IxvoNo.Localization;
using IxvoNo.Root;
using IxvoNo.Utility;
using IxvoNo.uGUIForms;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.UI.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
	public class LoginHalf : BasePopup<OneColumnPopup>
	{
		private Accept yesButton;
		private Cancel noButton;
		private FloatingLogo floatingLogo;

		private Controls.User userControl;
		private TitledInput password;
		private ToggleIxvoNo savePasswordToCacheToggle;

		private TitledButton resetPassword;
		private Action<string> onResetPassword;

		/// <summary>
		/// Supplies both the displayed user and the email used for login and password reset.
		/// </summary>
		private UserInfoLight lastUser;
		private Action              onLoginSuccess;
		private Action<Exception> onNeedToShowException;
		private Action<ButtonProcessResultCallbacks> onCancelLoginForm;

		public override UILayers myUILayer => UILayers.LoginForms;
		public Button CancelButton => noButton.button;
		public Button OKButton     => yesButton.button;

		public InputField PasswordInputField => password.input;

		/// <summary>
		/// Requires lastUser to be non-null, because OnLogin and the reset button read its eMail.
		/// CreateLayout must run before any control is added, and the returned promise is already
		/// resolved.
		/// </summary>
		public IPromise Initialize(UserInfoLight lastUser, Action onVersionNumberClicked, Action<ButtonProcessResultCallbacks> onCancelLoginForm, Action<string> onResetPassword, Action<ButtonProcessResultCallbacks> onSelectLanguage, Action onLoginSuccess, Action<Exception> onNeedToShowException)
		{
			this.onLoginSuccess          = onLoginSuccess;
			this.lastUser                = lastUser;
			this.onResetPassword         = onResetPassword;
			this.onNeedToShowException   = onNeedToShowException;
			this.onCancelLoginForm = onCancelLoginForm;

			CreateLayout();

			floatingLogo = AddFloatingLogo(Anchor.UpperCenter);
			floatingLogo.Initialize(Root.Root.ClientConfig.brandLogoTexture);

			Layout.border.enabled = false;
			Layout.background.color = Color.white;
			floatingLogo.gameObject.SetActive(true);

			//-----------------------------------------
			userControl = InstantiateControl<Controls.User>(Layout.panel.transform);
			userControl.transform.SetSiblingIndex(floatingLogo.transform.GetSiblingIndex() + 1);
			userControl.Initialize(this.lastUser, false, null);

			//-----------------------------------------
			var savedPassword = Root.Root.Profile.Authentication.GetSavedPassword();
			// An empty or null saved password leaves the save toggle off.
			var savedPasswordExisist = !string.IsNullOrEmpty(savedPassword);

			password = InstantiateControl<TitledInput>(Layout.panel.transform);
			password.Initialize(s => { },
				null, savedPassword,
				InputField.ContentType.Password,
				TouchScreenKeyboardType.Default);
			password.SetLabel(LocalizationKey._13_40_password);

			savePasswordToCacheToggle = ToggleIxvoNo.CreateVerticalLayoutNoBackground(Layout.panel.transform)
				.Initialize(LocalizationKey._57_158___save_password, savedPasswordExisist,null);
			//-----------------------------------------
			yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
			yesButton.Initialize(calbacks =>
			{
				OnLogin();
				calbacks.ProcessedAndReturnToThisForm();
			});
			//-----------------------------------------
			noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
			noButton.Initialize(callbacks =>
			{
				if (Root.Root.Profile.Authentication.LoginInProgress.Value)
				{
					Root.Root.Profile.Authentication.CancelLogin().Done(() =>
					{
						callbacks.ProcessedAndReturnToThisForm();
					});
					return;
				}
				this.onCancelLoginForm(callbacks);
			});

			Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight.SetVisible(true);
			Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight.
				SetMinimumRequirements(ConnectionState.Connected);


			//-----------------------------------------

			ProjectLocalization.GetFromServer().Done(projLocalization =>
			{
				if(this && projLocalization.Localizations.Length > 1)
				{
					AddRoundButton<SelectLanguageButton>(Anchor.UpperRight).
						Initialize(onSelectLanguage);
				}
			});
			//-----------------------------------------

			EnableDisableControls();
			// Focuses the password field, since the user is already fixed.
			if (password != null)
			{
				password.input.Select();
				password.input.ActivateInputField();
			}

			//-----------------------------------------
			var versionTextLabel = AddTextLabel(null, Anchor.LowerRight);
			versionTextLabel.Initialize(onVersionNumberClicked);
			versionTextLabel.SetLabel(Root.Root.GlobalConfig.appVersion);

			var visibleInConnected = versionTextLabel.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			visibleInConnected.Init(new List<ConnectionState> { ConnectionState.Connected }, .0f);

			Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged; ;
			// Applies the current connection state at once; a disconnect-type state unsubscribes
			// and cancels any running login.
			State_OnValueChanged(Root.Root.ServerConnector.State.Value);
			// Tries to log in immediately, so when a saved password and lastUser.eMail are both
			// present the request starts as soon as the form opens.
			this.OnLogin();
			return new Deferred().Resolve();

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
		}
		private void State_OnValueChanged(ConnectionState state)
		{
			switch (state)
			{
				case ConnectionState.Offline:
				case ConnectionState.Refresh:
				case ConnectionState.UnExpectedDisconnect:
					// A one-shot reaction; unlike the full form, the caller is never told to
					// close.
					Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
					if (Root.Root.Profile.Authentication.LoginInProgress.Value)
					{
						Root.Root.Profile.Authentication.CancelLogin();
					}
					return;
			}
		}

		private void EnableDisableControls()
		{
			yesButton.IsBusy = Root.Root.Profile.Authentication.LoginInProgress.Value;
			// Cancel is always usable here, even during a login, where its handler first cancels
			// the login.
			noButton.button.interactable = true;


			var interactableValue = !Root.Root.Profile.Authentication.LoginInProgress.Value;
			if (resetPassword != null && resetPassword.button.interactable != interactableValue)
			{
				resetPassword.button.interactable = interactableValue;
			}

			if (password != null && password.input.interactable != interactableValue)
			{
				password.input.interactable = interactableValue;
			}

			// During a login, OK keeps its earlier interactable value.
			if (Root.Root.Profile.Authentication.LoginInProgress.Value)
			{
				return;
			}

			// When idle, OK depends only on the password, because the email comes from lastUser.
			yesButton.button.interactable = !string.IsNullOrEmpty(this.password.input.text);
		}

		private void Update()
		{
			EnableDisableControls();
			if(yesButton.button.interactable && Input.GetKeyDown(KeyCode.Return))
			{
				OnLogin();
			}
		}

		private void OnLogin()
		{
			if (Root.Root.Profile.Authentication.LoginInProgress.Value)
			{
				return;
			}
			//--------------------------
			var userName = this.lastUser.eMail;
			var userPassword = password.input.text;

			// An empty stored email or an empty password aborts without any warning.
			if(string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword))
				return;

			EnableDisableControls();
			ResetControls();

			var savePasswordIntoCache = this.savePasswordToCacheToggle != null &&
			                            this.savePasswordToCacheToggle.GetCurrentValue();
			Debug.Log("Ready for log in with userName <" + userName + ">");
			// Two failure handlers are registered: one refreshes the controls and runs
			// OnException, the other shows an error popup.
			Root.Root.Profile.Authentication.Login(userName, userPassword, savePasswordIntoCache).Done(() =>
				{
					this.onLoginSuccess.Invoke();
				})
				.Fail(ex =>
				{
					EnableDisableControls();
					OnException(ex);
				})
				.Fail(ex => Core_old.GetUIRoot().ShowErrorPopup(ex));
		}

		private void OnException(Exception ex)
		{
			if (!this)
				return;


			EnableDisableControls();

			// Only the password and NotFound cases are handled locally; every other exception
			// clears warnings and goes to the caller.
			if (ex is ErrorEmptyUserPasswordException)
			{
				password.SetTitle(LocalizationKey._26_160_wrong_user_password_login);
				password.SetWarning(true);
				return;
			}

			if (ex is NotFoundException)
			{
				// code for user not exisiting or trying reset password if user exists with/without valid email for resetting
				this.HandleUserNotFound();
				return;
			}

			//---------------------
			ResetControls();
			onNeedToShowException(ex);
		}

		private void HandleUserNotFound()
		{
			password.SetTitle(LocalizationKey._13_40_password);
			password.SetWarning(true);

			// The reset button is created once and always passes the fixed lastUser.eMail.
			if (resetPassword == null)
			{
				resetPassword = InstantiateControl<TitledButton>(Layout.panel.transform.transform);
				resetPassword.Initialize(() =>
				{
					this.onResetPassword(lastUser.eMail);
				});
				resetPassword.SetWarning(true);
				resetPassword.SetTitle(LocalizationKey._15_42_reset_password);
				resetPassword.SetLabel(LocalizationKey._16_43_dont_have_reset_password);
			}
		}

		private void ResetControls()
		{
			if (password != null)
			{
				password.SetTitle(LocalizationKey._13_40_password);
				password.SetWarning(false);
			}
		}
	}
}
