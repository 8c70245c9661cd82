/*
 * Builds a bug-report popup with two headings, a multiline text field, a send button and a round
 * cancel button. Send stays disabled while the text is empty: both the field's change handler and
 * a final call after construction go through CheckMessageIsEmpty. Sending passes the current text
 * to onBugReported and then returns to this form.
 */
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Extensions;
using IxvoNo.DTS.Enums;
using IxvoNo.Utility;
using IxvoNo.Data.Enums;

namespace IxvoNo.uGUIForms
{
    public class ReportBug : BasePopup<OneColumnPopup>
    {
        public override UILayers myUILayer => UILayers.PopupWindows;

        private CenteredButton sendButton;

        public IPromise Initialize(string initReportText, System.Action<string> onBugReported, System.Action<ButtonProcessResultCallbacks> onCancel)
        {
            CreateLayout();

            Title titleHeader = InstantiateControl<Title>(Layout.panel.transform);
            titleHeader.Initialize();
            titleHeader.SetLabel(LocalizationKey.ReportBugThanks);

            Title descriptionHeader = InstantiateControl<Title>(Layout.panel.transform);
            descriptionHeader.Initialize();
            descriptionHeader.SetLabel(LocalizationKey.ReportBugDescription0);

            TitledInputMultiline reportText = InstantiateControl<TitledInputMultiline>(Layout.panel.transform);
            // CheckMessageIsEmpty uses sendButton, which is assigned only further down in this
            // method.
            reportText.Initialize(null, CheckMessageIsEmpty);
            reportText.SetLabelEmpty();
            if (string.IsNullOrEmpty(initReportText) == false)
                reportText.input.text = initReportText;

            this.sendButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            this.sendButton.Initialize(LocalizationKey.ReportBugSend,
              (ButtonProcessResultCallbacks calbacks) =>
              {
                  // Reads the field at click time, so edits made after Initialize are included.
                  onBugReported(reportText.input.text);
                  calbacks.ProcessedAndReturnToThisForm();
              });

            // Create cancel button
            this.AddRoundButton<Cancel>(Anchor.LowerCenter).Initialize((ButtonProcessResultCallbacks callbacks) => onCancel(callbacks));

            // Sets the initial enabled state from the prefilled text, now that sendButton exists.
            this.CheckMessageIsEmpty(initReportText);

            return new Deferred().Resolve();
        }

        private void CheckMessageIsEmpty(string userMessage)
        {
            this.sendButton.SetEnabledState(userMessage.IsNonEmptyValue());
        }
    }
}
