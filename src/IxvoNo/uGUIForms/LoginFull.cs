/*
 * A full-screen login form collects an email and a password, or a spy user name when the local
 * test-tools config turns that on, and passes them to the profile's Authentication service.
 * Initialize builds every control in order, subscribes to server connection state changes and
 * finally tries one login straight away. From then on, Update calls EnableDisableControls every
 * frame so busy and interactable flags follow Authentication.LoginInProgress. OnLogin starts the
 * request. Its failures go to OnException, which marks the offending field, adds a reset-password
 * button when the user is not found, or hands the exception to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
	public class LoginFull : BasePopup<OneColumnPopup>
	{
		private Accept yesButton;
		private Cancel noButton;
		private WelcomeLogo header;

		private TitledInput username;
		private TitledInput password;
		private TitledInput spyUserName;
		/// <summary>
		/// Created only when spy login is off, so it is null whenever spyUserName exists; OnLogin
		/// treats a null toggle as "do not save".
		/// </summary>
		private ToggleIxvoNo savePasswordToCacheToggle;

		/// <summary>
		/// Stays null until the first NotFoundException; HandleUserNotFound creates it once and
		/// EnableDisableControls skips it while null.
		/// </summary>
		private TitledButton resetPassword;
		private Action<string> onResetPassword;
		private bool allowSignUp;

		private Action              onLoginSuccess;
		private Action<Exception> onNeedToShowException;
		private Action<ButtonProcessResultCallbacks> onCancelLoginForm;

		/// <summary>
		/// Counts clicks on the overlay delete button during this form's life; the fifth click
		/// wipes local data and quits.
		/// </summary>
		private int    hardResetButtonClicksCount;

		public override UILayers myUILayer => UILayers.LoginForms;
		public Button CancelButton => noButton.button;
		public Button OKButton     => yesButton.button;

		public InputField LoginInputField    => username.input;
		public InputField PasswordInputField => password.input;

		/// <summary>
		/// Stores the callbacks first because the button handlers and OnLogin read these fields.
		/// CreateLayout must run before anything touches Layout. The method always returns an
		/// already resolved promise, so the language button added later from the server's
		/// localization list is not covered by it.
		/// </summary>
		public IPromise Initialize(string preEnteredUserLoginName, Action onVersionNumberClicked, bool allowSignUp, Action<ButtonProcessResultCallbacks> onCancelLoginForm, Action<string> onResetPassword, Action<ButtonProcessResultCallbacks> onSelectLanguage, Action onLoginSuccess, Action<Exception> onNeedToShowException)
		{
			this.onLoginSuccess          = onLoginSuccess;
			this.allowSignUp             = allowSignUp;
			this.onResetPassword         = onResetPassword;
			this.onNeedToShowException   = onNeedToShowException;
			this.onCancelLoginForm = onCancelLoginForm;

			CreateLayout();

			var conf = Core_old.GetConfiguration();

			Layout.border.enabled = false;
			Layout.background.color = Color.white;

			header = InstantiateControl<WelcomeLogo>(Layout.panel.transform);
			header.Initialize(conf.GetWelcomeFormHeaderSprite(), WelcomeLogo.Screens.Login);
			header.gameObject.SetActive(true);

			username = InstantiateControl<TitledInput>(Layout.panel.transform);
			// Places the email field directly after the logo header in the panel's child order.
			username.transform.SetSiblingIndex(header.transform.GetSiblingIndex() + 1);
			username.Initialize(null,
				null, preEnteredUserLoginName,
				InputField.ContentType.Standard,
				TouchScreenKeyboardType.EmailAddress);
			username.SetLabel(LocalizationKey._12_39_email);

			var visibleInConnected = username.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			// Ties the email field to the Connected state through a ServerStatusObjectSwitcher;
			// the password field, save toggle, OK button and version label get the same treatment.
			visibleInConnected.Init(new List<ConnectionState>{ConnectionState.Connected}, 0.25f);

			//-----------------------------------------
			password = InstantiateControl<TitledInput>(Layout.panel.transform);
			password.Initialize(s => { },
				null, null,
				InputField.ContentType.Password,
				TouchScreenKeyboardType.Default);
			password.SetLabel(LocalizationKey._13_40_password);

			visibleInConnected = password.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			visibleInConnected.Init(new List<ConnectionState>{ConnectionState.Connected}, 0.25f);
			//-----------------------------------------
			TestTools testToolsConfig;
			// The spy field appears only when the local cache holds a TestTools entry with
			// enableSpyLogin set; a failed TryLoad short-circuits to false.
			var enableSpyLogin = Root.Root.LocalCache.Typed.TryLoad(out testToolsConfig) && testToolsConfig.enableSpyLogin;
			if (enableSpyLogin)
			{
				spyUserName = InstantiateControl<TitledInput>(Layout.panel.transform.transform);
				spyUserName.Initialize(s => { },
					null, null,
					InputField.ContentType.EmailAddress,
					TouchScreenKeyboardType.Default);
				spyUserName.SetLabel(LocalizationKey._14_41__spyModeUserName);
			}
			else
			{
				savePasswordToCacheToggle = ToggleIxvoNo.CreateVerticalLayoutNoBackground(Layout.panel.transform)
					.Initialize(LocalizationKey._57_158___save_password, false,null);
				visibleInConnected = savePasswordToCacheToggle.gameObject.AddComponent<ServerStatusObjectSwitcher>();
				visibleInConnected.Init(new List<ConnectionState>{ConnectionState.Connected}, 0.25f);
			}

			//-----------------------------------------
			yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
			// The OK button calls OnLogin and then tells the popup system to stay on this form;
			// the login result arrives later through the promise callbacks.
			yesButton.Initialize(calbacks =>
			{
				OnLogin();
				calbacks.ProcessedAndReturnToThisForm();
			});

			visibleInConnected = yesButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			visibleInConnected.Init(new List<ConnectionState> { ConnectionState.Connected }, 0.25f);

			//-----------------------------------------
			noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
			noButton.Initialize(callbacks =>
			{
				// While a login is running, Cancel first waits for CancelLogin to finish and keeps
				// the form open; only an idle Cancel is passed to the caller's onCancelLoginForm.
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
			Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight.SetMinimumRequirements(ConnectionState.Connected);

			//-----------------------------------------
			TestTools testToolsConfig2;
			// Read separately from the spy flag; the same TestTools entry controls whether the
			// hard-reset button is offered.
			var showHardResetButton =Root.Root.LocalCache.Typed.TryLoad(out testToolsConfig2) && testToolsConfig2.showHardResetButtonAtLoginScreen;
			if (showHardResetButton)
			{
				hardResetButtonClicksCount = 0;
				Core.Core.WindowsManager.Overlay.DeleteButtonBottomRight.SetVisible(true);
				// Removing before adding keeps exactly one subscription even if the overlay button
				// already held this handler.
				Core.Core.WindowsManager.Overlay.DeleteButtonBottomRight.OnClick -= OnDeleteButtonClick;
				Core.Core.WindowsManager.Overlay.DeleteButtonBottomRight.OnClick += OnDeleteButtonClick;
			}

			//-----------------------------------------
			ProjectLocalization.GetFromServer().Done(projLocalization =>
			{
				// The callback is asynchronous, so the Unity null check skips work on a destroyed
				// form; a project with a single localization (Length 1) gets no language button.
				if(this && projLocalization.Localizations.Length > 1)
				{
					AddRoundButton<SelectLanguageButton>(Anchor.UpperRight).
						Initialize(onSelectLanguage);
				}
			});

			//-----------------------------------------

			EnableDisableControls();
			// Focuses the email field so typing can start at once.
			username.input.Select();
			username.input.ActivateInputField();


			//-----------------------------------------
			var versionTextLabel = AddTextLabel(null, Anchor.LowerRight);
			versionTextLabel.Initialize(onVersionNumberClicked);
			versionTextLabel.SetLabel(Root.Root.GlobalConfig.appVersion);

			visibleInConnected = versionTextLabel.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			visibleInConnected.Init(new List<ConnectionState> { ConnectionState.Connected }, .0f);

			Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged; ;
			// Applies the current state immediately; if the server is already offline, the handler
			// unsubscribes itself right here.
			State_OnValueChanged(Root.Root.ServerConnector.State.Value);
			// Runs one login attempt at once; it returns early unless both the email and password
			// fields already hold text.
			this.OnLogin();
			return new Deferred().Resolve();
		}

		private void OnDeleteButtonClick()
		{
			this.hardResetButtonClicksCount++;
			// On the fifth click (count 5) everything under Application.persistentDataPath is
			// deleted, subdirectories recursively and then top-level files, PlayerPrefs are
			// cleared and the application quits.
			if (this.hardResetButtonClicksCount >= 5)
			{
				DirectoryInfo persistentDataPathDirInfo = new DirectoryInfo(Application.persistentDataPath);
				DirectoryInfo[] subdirectories = persistentDataPathDirInfo.GetDirectories();
				foreach (var dir in subdirectories)
				{
					dir.Delete(true);
				}

				FileInfo[] fileinfo = persistentDataPathDirInfo.GetFiles();
				foreach (var fileInfo in fileinfo)
				{
					fileInfo.Delete();
				}

				PlayerPrefs.DeleteAll();
				Application.Quit();
			}
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Both subscriptions are on global objects that outlive this form, so they are removed
			// here.
			Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
			Core.Core.WindowsManager.Overlay.DeleteButtonBottomRight.OnClick -= OnDeleteButtonClick;
		}
		private void State_OnValueChanged(ConnectionState state)
		{
			switch (state)
			{
				case ConnectionState.Offline:
				case ConnectionState.Refresh:
				case ConnectionState.UnExpectedDisconnect:
					// Unsubscribes on the first disconnect-type state, so this reaction happens at
					// most once per form.
					Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;

					if (Root.Root.Profile.Authentication.LoginInProgress.Value)
					{
						Root.Root.Profile.Authentication.CancelLogin();
					}
					if(allowSignUp)
					{
						// Only forms that allow sign-up call back to the caller, using a fresh
						// ButtonProcessResultCallbacks because no button started this.
						this.onCancelLoginForm(new ButtonProcessResultCallbacks());
					}
					return;
			}
		}

		private void EnableDisableControls()
		{
			// Runs every frame from Update; each interactable flag is compared before it is
			// written so unchanged values are left alone.
			yesButton.IsBusy = Root.Root.Profile.Authentication.LoginInProgress.Value;
			var interactableValue = allowSignUp;
			// Cancel is usable only when sign-up is allowed, and that does not depend on login
			// progress.
			if (noButton.button.interactable != interactableValue)
			{
				noButton.button.interactable = interactableValue;
			}

			interactableValue = !Root.Root.Profile.Authentication.LoginInProgress.Value;
			if (username.input.interactable != interactableValue)
			{
				username.input.interactable = interactableValue;
			}

			if (resetPassword != null && resetPassword.button.interactable != interactableValue)
			{
				resetPassword.button.interactable = interactableValue;
			}

			if (password.input.interactable != interactableValue)
			{
				password.input.interactable = interactableValue;
			}

			// While logging in, the hard-reset button is hidden and OK keeps whatever interactable
			// value it had before.
			if (Root.Root.Profile.Authentication.LoginInProgress.Value)
			{
				Core.Core.WindowsManager.Overlay.DeleteButtonBottomRight.SetVisible(false);
				return;
			}

			// When idle, OK needs both fields non-empty: "a@b" with an empty password leaves it
			// disabled.
			yesButton.button.interactable = !string.IsNullOrEmpty(this.username.input.text) &&
			                                !string.IsNullOrEmpty(this.password.input.text);
		}

		private void Update()
		{
			EnableDisableControls();

			// Return acts like pressing OK, and only when OK is interactable.
			if(yesButton.button.interactable && Input.GetKeyDown(KeyCode.Return))
			{
				OnLogin();
			}
		}

		private void OnLogin()
		{
			// Ignores repeat calls while a login is already running, for example Return pressed
			// again.
			if (Root.Root.Profile.Authentication.LoginInProgress.Value)
			{
				return;
			}
			//--------------------------
			var userName = string.Empty;
			if(username != null)
			{
				userName = username.input.text;
			}
			var userPassword = password.input.text;
			var spyName = string.Empty;
			if(spyUserName != null)
			{
				spyName = spyUserName.input.text;
			}

			// Missing email or password aborts silently; the field warnings are not touched.
			if(string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword))
				return;

			EnableDisableControls();
			ResetControls();

			// Any non-empty spy name switches to SpyLogin, which ignores the save-password choice.
			var spyLogin = !string.IsNullOrEmpty(spyName);
			if(spyLogin)
			{
				Debug.Log("Ready for log in with userName <" + userName + "> (spy mode)");
				// On success onLoginSuccess is passed directly; two failure handlers are
				// registered, OnException and an error popup.
				Root.Root.Profile.Authentication.SpyLogin(userName, userPassword, spyName).Done(onLoginSuccess).
					Fail(OnException).Fail(ex => Core_old.GetUIRoot().ShowErrorPopup(ex));
				return;
			}

			var savePasswordIntoCache = this.savePasswordToCacheToggle != null &&
			                            this.savePasswordToCacheToggle.GetCurrentValue();
			Debug.Log("Ready for log in with userName <" + userName + ">");
			// Unlike the spy path, the failure handler refreshes the controls before OnException
			// runs.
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
			// The Unity destroyed-object check covers failures that arrive after the form has
			// closed.
			if (!this)
				return;
			EnableDisableControls();

			// Each of the three known exception types marks its field and returns without calling
			// onNeedToShowException.
			if (ex is ErrorEmptyEmailException)
			{
				username.SetTitle(LocalizationKey._25_159_wrong_email_login);
				username.SetWarning(true);
				return;
			}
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
			if (username != null)
			{
				username.SetTitle(LocalizationKey._12_39_email);
				username.SetWarning(true);
			}

			password.SetTitle(LocalizationKey._13_40_password);
			password.SetWarning(true);


			// Created only once, so repeated NotFound failures do not stack buttons.
			if (resetPassword == null)
			{
				var userNameStr = string.Empty;
				if (username != null)
				{
					userNameStr = username.input.text;
				}

				resetPassword = InstantiateControl<TitledButton>(Layout.panel.transform.transform);
				resetPassword.Initialize(() =>
				{
					// Reads the email text at click time; the captured userNameStr is used only if
					// the field is gone.
					this.onResetPassword(username != null ? username.input.text : userNameStr);
				});
				resetPassword.SetWarning(true);
				resetPassword.SetTitle(LocalizationKey._15_42_reset_password);
				resetPassword.SetLabel(LocalizationKey._16_43_dont_have_reset_password);

				var visibleInConnected = resetPassword.gameObject.AddComponent<ServerStatusObjectSwitcher>();
				visibleInConnected.Init(new List<ConnectionState> { ConnectionState.Connected }, 0.25f);
			}
		}

		/// <summary>
		/// Restores the default titles and clears warnings, undoing what OnException and
		/// HandleUserNotFound set.
		/// </summary>
		private void ResetControls()
		{
			if (username != null)
			{
				username.SetTitle(LocalizationKey._12_39_email);
				username.SetWarning(false);
			}

			if (password != null)
			{
				password.SetTitle(LocalizationKey._13_40_password);
				password.SetWarning(false);
			}
		}
	}
}
