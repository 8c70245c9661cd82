/*
 * Popup that edits the currency and weight units stored in summary report settings for one
 * coverage. Initialize builds the layout (title, currency field, weight selector, OK and round
 * Cancel buttons) and then loads the current settings asynchronously to prefill it. On OK, the
 * settings are fetched again, the price and weight formats are rewritten as "{0} " plus the unit,
 * and the result is saved; the out promise resolves with OK on success or is rejected on any
 * failure. Cancel resolves it with Cancel. The returned promise resolves as soon as the layout
 * exists, and OK is enabled only while the currency text is non-empty.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Data.Enums;
using IxvoNo.uGUIForms;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.UI.Common;
using IxvoNo.UI.Controls;
using IxvoNo.Utility;
using IxvoNo.Root;
using IxvoNo.Common.Extensions;
using DialogOKCancelResults = IxvoNo.UI.Common.DialogOKCancelResults;
using LocalizationKey = IxvoNo.DTS.Enums.LocalizationKey;

namespace IxvoNo.UI.Forms
{
	public class ProductsReportInfoMeasurementUnitsEditorDialog : BasePopup<OneColumnPopup>
	{
		private CenteredButton okButton;
		public override UILayers myUILayer => UILayers.PopupWindows;

		private LayoutCurrencyUnitSelector currencySelector;
		private LayoutWeightUnitSelector weightSelector;

		
		
		public IPromise Initialize(SummaryReportSettings.Coverage settingsCoverage, string uploadingFileName, out IPromise<DialogOKCancelResults, ButtonProcessResultCallbacks> dialogResult)
		{
			// Resolved at the end of Initialize, so callers learn the popup is built; the user's
			// choice arrives through dialogResult instead.
			Deferred popupResult = new Deferred();
			var dialogResultDeferred = new Deferred<DialogOKCancelResults, ButtonProcessResultCallbacks>();

			CreateLayout();

			
			LayoutTitleCentered.Create(Layout.panel.transform).Initialize(LocalizationKey._40Product__39Product_Report_Settings_);

			// okButton does not exist yet, which is why CheckTextIsEmpty checks it for null.
			currencySelector = LayoutCurrencyUnitSelector.Create(Layout.panel.transform).Initialize("", CheckTextIsEmpty);
			// No change callback is needed, because the selection is read only when OK is pressed.
			weightSelector = LayoutWeightUnitSelector.Create(Layout.panel.transform).Initialize(null);
			
			okButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
			okButton.Initialize(LocalizationKey._1Ball__0OK, (callbacks) =>
			{
				// Fetches fresh settings on each press and changes only the two format fields
				// before saving.
				Root.Root.Profile.SummaryReport.GetSettings(settingsCoverage).Done(currentReportSettings =>
				{
					// For an entered currency "USD", the stored price format becomes "{0} USD".
					currentReportSettings.PricesFormat = "{0} " + currencySelector.GetEnteredText();
					// If no weight button is selected, the null label concatenates as empty and
					// the format becomes "{0} ".
					currentReportSettings.WeightsFormat = "{0} " + weightSelector.GetSelectedUnitAsText();
					
					Root.Root.Profile.SummaryReport.Save(settingsCoverage, currentReportSettings)
						.Done(() =>
						{
							dialogResultDeferred.Resolve(DialogOKCancelResults.OK, callbacks);
						})
						.Fail(ex =>
						{
							dialogResultDeferred.Reject(ex);
						});
				}).Fail(ex => dialogResultDeferred.Reject(ex));
			});
			// Replaces the OK label with text from another key, formatted with the uploading file
			// name.
			okButton.SetLabel(LocalizationKey._414Search_results_for____0225uploadingFileNameAsKey, uploadingFileName);
			
			AddRoundButton<IxvoNo.uGUIForms.Controls.Cancel>(Anchor.LowerCenter, 1).Initialize(
				(callbacks) => { dialogResultDeferred.Resolve(DialogOKCancelResults.Cancel, callbacks); });
			
			// The field starts empty, so OK starts disabled.
			CheckTextIsEmpty("");
			
			
			Root.Root.Profile.SummaryReport.GetSettings(settingsCoverage)
				.Done(currentReportSettings =>
				{
					if (currentReportSettings.PricesFormat.IsNonEmptyValue())
					{
						// Removes the placeholder and trims the rest, so "{0} EUR" becomes "EUR"
						// in the field.
						var currentCurrency = currentReportSettings.PricesFormat.Replace("{0}", "").Trim();
						
						currencySelector.SetEnteredText(currentCurrency);
					}
					
					if (currentReportSettings.WeightsFormat.IsNonEmptyValue())
					{
						var currentWeightsFormat = currentReportSettings.WeightsFormat.Replace("{0}", "").Trim();
						
						// Matches the stored unit case-insensitively against the button labels; no
						// match keeps the first button selected.
						weightSelector.TrySetSelectedUnit(currentWeightsFormat);
					}
					
					// Re-checks the OK state after prefilling, using the stored price format
					// rather than the field text.
					CheckTextIsEmpty(currentReportSettings.PricesFormat);
				});
						
			
			
			dialogResult = dialogResultDeferred;

			return popupResult.Resolve();
		}

		private void CheckTextIsEmpty(string message)
		{
			// Enabled only when IsNonEmptyValue accepts the text.
			if (okButton != null)
				okButton.SetEnabledState(message.IsNonEmptyValue());
		}
	}
}
