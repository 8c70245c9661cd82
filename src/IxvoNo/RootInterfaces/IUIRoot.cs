/*
 * Top-level UI contract: it registers forms and gives the transform they sit under. It opens the
 * main menu, welcome screen, team and user forms, documents, messages and error popups. Events
 * report splash-screen and options-menu changes. The restart, retry and measurement-units dialogs
 * return promises, and the last one yields OK or Cancel.
 */
using System;
using UnityEngine;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using static IxvoNo.DTS.SummaryReportSettings;
using IxvoNo.API.Enums;
using IxvoNo.UI.Forms;
using IxvoNo.UI.Common;
using Base = IxvoNo.UI.Forms.Base;

namespace IxvoNo.RootInterfaces
{
	public interface IUIRoot
	{
		event Action OnSplashScreenAnimationCompleted;
		event Action OnSplashScreenHide;
		event Action OnOptionsMenuStateChanged;
		bool OptionsMenuOpenedState { get; }

		IPromise<Transform> GetRootTransformForUIForms();

		void RegisterForm(Base formComponent);
		void UnregisterForm(Base formComponent);

		void GoToDocument();

		void ShowMainMenu();
		void ShowWelcomeScreen();
		void SetWaitingForNICStatus(bool waitingForNIC);

		IPromise ShowApplicationRestartDialog();
		IPromise ShowRetryButton();

		void ShowCreateTeamForm();
		void ShowEditTeamSettingsForm(Guid teamId);
		void ShowEditTeamForm(Guid teamId);
		void ShowMergeTeamsForm(Guid teamId1, Guid teamId2);

		void ShowCreateTeammateForm(Guid teamId);

		void ShowCreateUserForm();
		void ShowEditUserForm(Guid userId);

		void CreateDocument(bool showOnlyMyDocuments);
		void OpenDocument(Guid documentId);

		void ShowMessageOK(LocalizationKey textKey, params object[] args);
		void ShowMessagePopup(LocalizationKey textKey, params object[] args);

		/// <summary>
		/// Error popups come from a server error, an exception, or a localization key with format
		/// arguments.
		/// </summary>
		void ShowErrorPopup(ServerError serverError);
		void ShowErrorPopup(Exception ex);
		void ShowErrorPopup(LocalizationKey textKey, params object[] args);

		IPromise<DialogOKCancelResults> ShowProductsReportInfoMeasurementUnitsEditorDialog(Coverage settingsCoverage, string uploadingFileName);
	}
}
