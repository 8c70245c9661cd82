namespace IxvoNo.DTS.Enums
{
    public enum LocalizationKey
    {
        None,
        ErrorNoServerConnection,
        ErrorServerOperationFailed,
        ErrorEmptyTeamName,
        ErrorEmptyEmail,
        ErrorInvalidEmailFormat,
        ErrorUserNameOrEmailAlreadyExists,

        AddAvatarHere,

        SignUpEditAccountHeader,
        SignUpUserAvatarPlaceholder,
        SignUpTeamNameInputTitle,
        SignUpTeamNameInputTitleEmpty,
        SignUpFullNameInputTitle,
        SignUpFullNameInputTitleEmpty,
        SignUpCustomerNumberInputTitle,
        SignUpRegionCodeInputTitle,
        SignUpLoginNameInputTitle,
        SignUpLoginNameInputTitleEmpty,
        SignUpLoginNameInputTitleInvalid,
        SignUpPasswordInputTitle,
        SignUpPasswordInputTitleEmpty,
        SignUpButton,
        SignUpToggleAccountEnabledText,
        SignUpTeamLogoPlaceholder,

        ErrorEmptyUserName,
        ErrorEmptyFullName,
        ErrorEmptyUserPassword,
        ErrorAuthenticationFailure,
        SignInButton,
        SignInEMailInputTitle,
        SignInPasswordInputTitle,
        SignInSpyLoginInputTitle,
        SignInRequestNewPassword,

        ErrorDocumentNotFound,

        ConfirmDeleteDocumentMessage,
        ConfirmDeleteDocumentYes,

        DocmentLastSaved,
        DefaultDocumentName,

        SettingsDeleteButtonLabel,
        SettingsRevisionsButtonLabel,
        SettingsMeasureButtonLabel,
        SettingsFullMenuButtonLabel,
        SettingsUndoButtonLabel,

        DimensionsXLabel,
        DimensionsYLabel,
        DimensionsZLabel,

        SceneSettingsHeader,
        SceneSettingsDocumentNameLabel,
        SceneSettingsFloorEnabledLabel,
        SceneDimensionsLabel,

        ProductSettingsUngroupButtonText,
        ProductSettingsGroupButtonText,

        EMailWithPDFSenderName,
        EMailWithPDFSubject,
        EMailWithPDFBody,
        EMailWithPDFSent,
        EMailWithImageSent,

        EMailWithPasswordSenderName,
        EMailWithPasswordSubject,
        EMailWithPasswordBodyBeforePassword,
        EMailWithPasswordBodyAfterPassword,
        EMailWithPasswordSent,
        ErrorWithEmailSending,
        ErrorFileReadFailed,
        ErrorFileWriteFailed,
        ErrorInvalidInput,
        AskEmail,

        ConfirmDeleteTeammate,
        Delete,
        OK,

        FloorArtboardOptionName,
        FloorMaterialSelectorName,

        SkyboxBrightness,

        RequestNewPasswordHeader,
        ResetCodeHeader,
        RequestNewPasswordCodeSent,
        ResetCodeFieldLabel,
        ResetNewPasswordLabel,
        ResetConfirmPasswordLabel,
        ResetCodeResendButton,
        ResetPasswordChangedMessage,

        ErrorResetCodeInvalid,
        ErrorResetCodeTooManyAttempts,
        ErrorPasswordsDoNotMatch,
        ErrorPasswordTooShort,
        ProductsSearchPlaceholder,
        ErrorUnknown,

        ImageFileUploaderWelcomeText,
        ImageFileUploaderWrongFormatHeader,
        ImageFileUploaderWrongFormatText,

		RenameOrSaveAsNewButtonRename,
		RenameOrSaveAsNewButtonSaveAsNew,
        RenameOrSaveAsNewButtonSaveAsNewWithoutArtboards,

		ArtboardImageTooLarge,

        Meters,
        Feet,
        Artboard,

        IJumpOnThings,
        ThingsJumpsOnMe,

        RetryButton,
        ProductsUpdateFailed,

        SendMessageButton,
        MessageTextHere,

        ConfirmDeleteTeam,
        ConfirmDeleteAccount,

        SelectTeamToMerge,

        MoveUserToTeamHeader,
        MoveUserToTeamMembersCount,
        MoveUserToTeamEmpty,
        MoveUserToTeamConfirmSingle,
        MoveUserToTeamConfirmMulti,
        MoveUserToTeamBack,

        AutoLoginAfterOfflineFailedMessage,
        ShareDocumentsOptionName,

        SendButton,
        ReportBugHeader,
        ReportBugSendSuccess,
        ReportBugSendFailure,
        ReportBugTextInputTitle,

        ErrorProxyConnection,
        ErrorServerDnsResolve,

        ErrorBadData,

        PDFSettingsPage1TitleText,
        PDFSettingsPage2TitleText,
        PDFSettingsPage3TitleText,
        PDFSettingsImportExportDescription,

        StartSelfTestButton,

        SummaryReportYourExhibitionDesign,
        SummaryReportItem,
        SummaryReportCode,
        SummaryReportWeight,
        SummaryReportQuantity,
        SummaryReportCost,
        SummaryReportTotal,

		MainMenuManageTeamAccountsHeader,
		MainMenuManageAllAccountsHeader,
		MainMenuManageMiscellaneousHeader,

		MainMenuMyDocumentsButton,
		MainMenuDocumentsButton,
		MainMenuTeamManagementButton,
		MainMenuUsersManagementButton,
		MainMenuTeamsManagementButton,
		MainMenuCategoriesAndProductsManagementButton,
		MainMenuServerSettingsManagementButton,
		MainMenuLocalizationsSettingsButton,
		MainMenuPDFSettingsTeamButton,
		MainMenuPDFSettingsDatabaseButton,

        SummaryReportProductsInfoImportSuccessMessage,
        SummaryReportProductsInfoImportFailedMessage,

        ProductsReportInfoMeasurementUnitsEditorDialogHeader,
        WeightLabelPound,
        WeightLabelKilogram,
        SummaryReportProductsInfoImportCurrencyPlaceholder,
        ProductsReportInfoMeasurementUnitsEditorDialogOKButton,

        ArtboardImageMissed,

        TeamIsAutoGeneratedToggleLabel,

        PDFSettingsDatabaseButtonText,
        PDFSettingsTeamButtonText,

        SavePasswordToCacheToggleText,
        ShowGridLinesToggleText,

        MissedFontError,

        LocalizationApplyFailed,

        ErrorSendingLog,
        OpenFileDialogTitle,
        SaveFileDialogTitle,
        SaveFileDialogMessage,

        ToggleEUGDPRText,

        RequestQuoteEMailSender,
        RequestQuoteEMailSubject,
        RequestQuoteEMailBody,

        ClientAutoUpdateBlocked,
        ProductMissingErrorMessage,
        DocUrlCopiedToBufferMessage,

        ServerStateOffline,
        ServerStateConnecting,
        ServerStateInitializing,
        ServerStateGuest,
        ServerStateOnline,

        ExternalRendererName,

        DocumentName,
        DocumentCreatedDate,
        DocumentLastModifiedDate,

        SceneLightIntensity,

		MainMenuNotificationEmailsButton
    }
}
