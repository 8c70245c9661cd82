/*
 * Text field for a currency unit, created from its prefab and set up through Initialize.
 * Initialize localizes the placeholder, fills the starting text, forces standard content and the
 * default keyboard, and, when a callback is given, strips line endings from every edit before
 * reporting it. Reading with GetEnteredText strips line endings too, while SetEnteredText writes
 * the text as given.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS.Localization;
using IxvoNo.Utility;
using IxvoNo.UI.Forms;
using IxvoNo.Localization;
using IxvoNo.Common.Extensions;
using IxvoNo.Root;


namespace IxvoNo.UI.Controls
{
    [ResourcesPath("UI/Controls/LayoutCurrencyUnitSelector")]
    public class LayoutCurrencyUnitSelector : Base
    {
		[SerializeField] private MultimodeInput input;

		
		public static LayoutCurrencyUnitSelector Create(Transform parent)
		{
			return Base.Create<LayoutCurrencyUnitSelector>(parent);
		}

		public LayoutCurrencyUnitSelector Initialize(string defaultValue, Action<string> onValueChanged)
		{
			// The placeholder is typed as a Graphic; the cast requires the prefab to use a legacy
			// Text there.
			Core_old.GetLocalization().Localize((UnityEngine.UI.Text)input.placeholder, IxvoNo.DTS.Enums.LocalizationKey._415_2E_g_2E__0228CPC_C2D_CTR);

			// Both null and empty input give an empty field.
			input.text = string.IsNullOrEmpty(defaultValue)
				? string.Empty
				: defaultValue;

			input.contentType = InputField.ContentType.Standard;
			input.keyboardType = TouchScreenKeyboardType.Default;
			
			if (onValueChanged != null)
				input.onValueChanged.AddListener((newValue) =>
				{
					// Writes the cleaned text back into the field, so line breaks never stay in
					// it, and then reports that cleaned value.
					input.text = newValue.ClearEOL();
						
					if (onValueChanged != null)
						onValueChanged(input.text);
				});

			return this;
		}

		public string GetEnteredText()
		{
			return input.text.ClearEOL();
		}

		public void SetEnteredText(string text)
		{
			// Not cleaned here; line endings are stripped only when the text is read back.
			input.text = text;
		}
	}
}
