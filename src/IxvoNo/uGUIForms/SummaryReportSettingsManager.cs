/*
 * Shows the summary report settings window for a store or team coverage. It loads the saved
 * settings, builds a settings body and a PDF-mode toggle, and saves every change back through the
 * profile. The controls are built in the Always handler, so they appear whether the load succeeds
 * or not, falling back to SummaryReportSettings.Default. All callbacks share one local settings
 * object: each changes it and then calls OnSettingsChanged, which saves it and pushes it into the
 * body. The returned promise resolves at once, before the controls exist.
 */
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.UI.Controls;
using IxvoNo.Utility;
using IxvoNo.Data.Enums;
using IxvoNo.Common.Promises;
using System;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;
using IxvoNo.uGUIForms.Controls;

namespace IxvoNo.uGUIForms
{
    public class SummaryReportSettingsManager : BaseLayouted<MinimizableList>
    {
        /// <summary>
        /// This is null until the load completes. OnSettingsChanged uses it, and is only reached
        /// from callbacks created after it is assigned.
        /// </summary>
        private SummaryReportSettingsBody settingsBody;

        public override UILayers myUILayer { get { return UILayers.Windows; } }

        public IPromise Initialize(SummaryReportSettings.Coverage settingsCoverage, Action onMenuButton)
        {
            CreateLayout();

            Layout.menuButton.onClick.AddListener(() => onMenuButton());

            // The window gets a component that closes it on disconnect.
            gameObject.AddComponent<CloseWindowOnDisconnect>().Init();

            SummaryReportSettings localSummaryReportSettings = SummaryReportSettings.Default;

            Root.Root.Profile.SummaryReport.GetSettings(settingsCoverage)
                .Done(_summaryReportSettings =>
                {
                    // On success, the loaded settings replace the default in the captured local
                    // that the Always handler and every callback use.
                    localSummaryReportSettings = _summaryReportSettings;
                })
            .Always(() =>
            {
                var accessLevel = Root.Root.Profile.CurrentUserInfo.Value.accessLevel;

                // For Store, CSV import needs RegionalManager or StoreManager. For Team, it needs
                // one of those or Manager, plus the config flag, so a Manager with the flag off
                // sees no import. Any other coverage never shows it.
                bool showCSVImport = settingsCoverage switch
                {
                    SummaryReportSettings.Coverage.Store =>
                        accessLevel == AccessLevel.RegionalManager ||
                        accessLevel == AccessLevel.StoreManager,

                    SummaryReportSettings.Coverage.Team =>
                        (accessLevel == AccessLevel.RegionalManager ||
                         accessLevel == AccessLevel.StoreManager ||
                         accessLevel == AccessLevel.Manager) &&
                        Core_old.GetConfiguration().GetShowCSVImportForTeamSummaryReportFlag(),

                    _ => false
                };

                settingsBody = InstantiateControl<SummaryReportSettingsBody>(Canvas.transform);
                // Only the four page flags are copied from the body's details. PDFModeEnabled
                // stays under the toggle's control.
                settingsBody.Initialize(
                    localSummaryReportSettings,
                    newDetails =>
                    {
                        localSummaryReportSettings.ShowTitlePage = newDetails.ShowTitlePage;
                        localSummaryReportSettings.ShowImage2D = newDetails.ShowImage2D;
                        localSummaryReportSettings.ShowImage3D = newDetails.ShowImage3D;
                        localSummaryReportSettings.ShowSummaryPage = newDetails.ShowSummaryPage;

                        OnSettingsChanged(settingsCoverage, localSummaryReportSettings);
                    },
                    showCSVImport,
                    () => OnUploadCSVButton(settingsCoverage),
                    () => OnDownloadCSVButton());

                // The toggle label follows the coverage, and any other coverage uses the store
                // report header key.
                LocalizationKey labelKey = settingsCoverage switch
                {
                    SummaryReportSettings.Coverage.Store => LocalizationKey._USSettingsPDFModeStoreToggle,
                    SummaryReportSettings.Coverage.Team => LocalizationKey._USSettingsPDFModeTeamToggle,
                    _ => LocalizationKey._USSummaryReportFormStoreReportHeader2
                };

                var pdfModeToggle = ToggleIxvoNo.CreateFloat(Canvas.transform, Anchor.UpperLeftNextToMainMenuButton);

                pdfModeToggle.Initialize(labelKey, localSummaryReportSettings.PDFModeEnabled, newVal =>
                {
                    localSummaryReportSettings.PDFModeEnabled = newVal;

                    // Turning PDF mode on while all four page flags are off switches all four on,
                    // so enabling never leaves every page off. Turning it off leaves the flags as
                    // they are.
                    if (localSummaryReportSettings.PDFModeEnabled)
                    {
                        if (!localSummaryReportSettings.ShowTitlePage &&
                            !localSummaryReportSettings.ShowImage2D &&
                            !localSummaryReportSettings.ShowImage3D &&
                            !localSummaryReportSettings.ShowSummaryPage)
                        {
                            localSummaryReportSettings.ShowTitlePage = true;
                            localSummaryReportSettings.ShowImage2D = true;
                            localSummaryReportSettings.ShowImage3D = true;
                            localSummaryReportSettings.ShowSummaryPage = true;
                        }
                    }

                    OnSettingsChanged(settingsCoverage, localSummaryReportSettings);
                });
            });

            return new Deferred().Resolve();
        }

        private void OnSettingsChanged(SummaryReportSettings.Coverage settingsCoverage, SummaryReportSettings summaryReportSettings)
        {
            // The settings are saved first and then pushed into the body, so the body also shows
            // flags forced on by the toggle.
            Root.Root.Profile.SummaryReport.Save(settingsCoverage, summaryReportSettings);

            settingsBody.UpdateSettings(summaryReportSettings);
        }

        private void OnDownloadCSVButton()
        {
            // The download does not depend on coverage, while the upload is scoped to the window's
            // coverage.
            Core_old.GetProductReportInfoController().SaveAllAvailableProductsToCSV();
        }

        private void OnUploadCSVButton(SummaryReportSettings.Coverage settingsCoverage)
        {
            Core_old.GetProductReportInfoController().LoadProductsReportInfoFromCSV(settingsCoverage);
        }
    }
}
