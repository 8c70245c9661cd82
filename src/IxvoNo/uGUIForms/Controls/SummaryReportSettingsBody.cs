/*
 * Presents report page toggles, CSV import and export buttons, and localized page titles, and
 * reports the user's choices as a new SummaryReportSettings. Initialize fills the toggles from the
 * given settings, wires toggle and button events to the caller's callbacks, and localizes the
 * titles. UpdateSettings pushes new settings in later. While settings are being pushed in, toggle
 * events are muted so the change does not echo back to the caller.
 */
using System;
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Utility;
using IxvoNo.DTS;
using TMPro;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms.Controls
{
    public class SummaryReportSettingsBody : Base
    {
        [SerializeField] private Toggle Page1Toggle;
        [SerializeField] private Toggle Page2Toggle;
        [SerializeField] private Toggle Image3DToggle;
        [SerializeField] private Toggle Image2DToggle;
        [SerializeField] private Toggle Page3Toggle;
        [SerializeField] private GameObject CSVOptionsRoot;
        [SerializeField] private Button UploadCSVButton;
        [SerializeField] private Button DownloadCSVButton;

        [SerializeField] private TMP_Text Page1TitleText;
        [SerializeField] private TMP_Text Page2TitleText;
        [SerializeField] private TMP_Text Page3TitleText;
        [SerializeField] private TMP_Text ImportExportDescriptionText;

        [SerializeField] private TMP_Text Page1NumberText;
        [SerializeField] private TMP_Text Page2NumberText;
        [SerializeField] private TMP_Text Page3NumberText;

        /// <summary>
        /// True only inside UpdateToggles, so programmatic isOn changes do not call
        /// onSettingsChanged.
        /// </summary>
        private bool ignoreToggleEvents;

        public void Initialize(SummaryReportSettings currentSummaryReportSettings, 
            Action<SummaryReportSettings> onSettingsChanged, bool showCSVOptions, 
            Action onUploadCSVButton, Action onDownloadCSVButton)
        {
            // Each call adds another set of listeners, so calling Initialize again makes each
            // toggle change report more than once.
            UpdateToggles(currentSummaryReportSettings);

            CSVOptionsRoot.SetActive(showCSVOptions);

            // Page2Toggle gets no listener; its state follows the two image toggles.
            Page1Toggle.onValueChanged.AddListener((value) => { SettingsChanged(onSettingsChanged); });
            Image2DToggle.onValueChanged.AddListener((value) => { SettingsChanged(onSettingsChanged); });
            Image3DToggle.onValueChanged.AddListener((value) => { SettingsChanged(onSettingsChanged); });
            Page3Toggle.onValueChanged.AddListener((value) => { SettingsChanged(onSettingsChanged); });

            UploadCSVButton.onClick.AddListener(() => { onUploadCSVButton(); });
            DownloadCSVButton.onClick.AddListener(() => { onDownloadCSVButton(); });

            Localize(Page1TitleText, LocalizationKey.IDS_TITLE_PAGE);
            Localize(Page2TitleText, LocalizationKey.IDS_IMAGES_PAGE);
            Localize(Page3TitleText, LocalizationKey.IDS_SUMMARY_PAGE);
            Localize(ImportExportDescriptionText, LocalizationKey.IDS_IMPORT_EXPORT_DESCRIPTION);
        }

        private void SettingsChanged(Action<SummaryReportSettings> onSettingsChanged)
        {
            if (ignoreToggleEvents) return;
            onSettingsChanged(GetCurrentSummaryReportSettings());
        }

        private void UpdateToggles(SummaryReportSettings currentSummaryReportSettings)
        {
            ignoreToggleEvents = true;

            // With PDF mode off, every page toggle is cleared, whatever the individual flags say.
            Page1Toggle.isOn = (currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowTitlePage);
            Image2DToggle.isOn = (currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowImage2D);
            Image3DToggle.isOn = (currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowImage3D);
            Page3Toggle.isOn = (currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowSummaryPage);

            // The images page counts as shown when either image kind is shown, using the toggles
            // just set above.
            Page2Toggle.isOn = (currentSummaryReportSettings.PDFModeEnabled &&
                                (Image2DToggle.isOn || Image3DToggle.isOn));

            ignoreToggleEvents = false;

            // Pages are numbered in order among those shown: with page 1 off and pages 2 and 3 on,
            // the labels read blank, 1, 2. Numbers are recomputed only when settings are pushed
            // in, not when the user toggles.
            int currentPageNumbr = 0;
            Page1NumberText.text = !Page1Toggle.isOn ? "" : (++currentPageNumbr).ToString();
            Page2NumberText.text = !Page2Toggle.isOn ? "" : (++currentPageNumbr).ToString();
            Page3NumberText.text = !Page3Toggle.isOn ? "" : (++currentPageNumbr).ToString();
        }

        private SummaryReportSettings GetCurrentSummaryReportSettings()
        {
            // Page2Toggle is not read; whether the images page appears is carried by the two image
            // flags.
            return new SummaryReportSettings()
            {
                ShowTitlePage = Page1Toggle.isOn,
                ShowImage2D = Image2DToggle.isOn,
                ShowImage3D = Image3DToggle.isOn,
                ShowSummaryPage = Page3Toggle.isOn,
            };
        }

        public void UpdateSettings(SummaryReportSettings newSettings)
        {
            UpdateToggles(newSettings);
        }

        /// <summary>
        /// This control has no main text label for the base class.
        /// </summary>
        protected override TMP_Text MainTextLabel => null;
    }
}
