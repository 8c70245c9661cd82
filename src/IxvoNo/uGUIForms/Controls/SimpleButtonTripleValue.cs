/*
 * Button with three labels that can show two localized texts separated by a colon. Each Initialize
 * overload blanks the second and third labels before the base class sets the first label and wires
 * the click.
 */
using System;
using IxvoNo.DTS.Enums;
using TMPro;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;

namespace IxvoNo.uGUIForms.Controls
{
    public class SimpleButtonTripleValue : SimpleButton
    {
        public TMP_Text buttonLabel2;
        public TMP_Text buttonLabel3;

        public override void Initialize(Action<ButtonProcessResultCallbacks> onClick)
        {
            SetCustomText(buttonLabel2, string.Empty);
            SetCustomText(buttonLabel3, string.Empty);
            base.Initialize(onClick);
        }
        
        public override void Initialize(LocalizationKey buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
        {
            SetCustomText(buttonLabel2, string.Empty);
            SetCustomText(buttonLabel3, string.Empty);
            base.Initialize(buttonLabelText, onClick);
        }

        public override void Initialize(LocalizationKeyKeeper buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
        {
            SetCustomText(buttonLabel2, string.Empty);
            SetCustomText(buttonLabel3, string.Empty);
            base.Initialize(buttonLabelText, onClick);
        }

        /// <summary>
        /// Localizes the first and third labels and puts a literal ": " between them, so the button
        /// reads first text, colon, second text.
        /// </summary>
        public void SetKeyColonKey(LocalizationKeyKeeper textKey1, LocalizationKeyKeeper textKey2)
        {
            Localize(buttonLabel1, textKey1);
            SetCustomText(buttonLabel2, ": ");
            Localize(buttonLabel3, textKey2);
        }
    }
}
