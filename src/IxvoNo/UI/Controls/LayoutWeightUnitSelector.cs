/*
 * Two MultimodeButtons act as a pair of exclusive options for a weight unit. Initialize wires each
 * button to Select, which marks the pressed one Selected and the other Normal. When a callback is
 * given, it also reports the matching localization key, then localizes both labels and starts with
 * the first button selected. The chosen unit is read and restored by its visible label text, not
 * by key.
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
using IxvoNo.DTS.Enums;
using TMPro;
using IxvoNo.Root;


namespace IxvoNo.UI.Controls
{
    [ResourcesPath("UI/Controls/LayoutWeightUnitSelector")]
    public class LayoutWeightUnitSelector : Base
    {
		[SerializeField] public MultimodeButton toggle1;
		[SerializeField] public TMP_Text toggle1Text;
		[SerializeField] public MultimodeButton toggle2;
		[SerializeField] public TMP_Text toggle2Text;
		
		public static LayoutWeightUnitSelector Create(Transform parent)
		{
			return Base.Create<LayoutWeightUnitSelector>(parent);
		}
		
		public LayoutWeightUnitSelector Initialize(Action<LocalizationKey> onValueChanged)
		{
			// Added before the callback listeners, so the modes already reflect the press when
			// onValueChanged runs.
			toggle1.onClick.AddListener(() => { Select(toggle1); });
			toggle2.onClick.AddListener(() => { Select(toggle2); });
			
			if (onValueChanged != null)
			{
				// Reports the localization key of the pressed option rather than its displayed
				// text.
				toggle1.onClick.AddListener(() => { onValueChanged(LocalizationKey._415_2E_g_2E__0159Lb); });
				toggle2.onClick.AddListener(() => { onValueChanged(LocalizationKey._415_2E_g_2E__0158Kg); });
			}

			Localize(toggle1Text, LocalizationKey._415_2E_g_2E__0159Lb);
			Localize(toggle2Text, LocalizationKey._415_2E_g_2E__0158Kg);
			
			// The first option is the default until TrySetSelectedUnit or a press changes it.
			toggle1.SetMode(MultimodeButton.Mode.Selected);
			toggle2.SetMode(MultimodeButton.Mode.Normal);

			return this;
		}

		private void Select(MultimodeButton newSelectedToggle)
		{
			toggle1.SetMode(newSelectedToggle == toggle1
				? MultimodeButton.Mode.Selected
				: MultimodeButton.Mode.Normal);

			toggle2.SetMode(newSelectedToggle == toggle2
				? MultimodeButton.Mode.Selected
				: MultimodeButton.Mode.Normal);
		}

		/// <summary>
		/// Returns the localized label, so the result depends on the current language; it is null
		/// when neither button is in Selected mode.
		/// </summary>
		public string GetSelectedUnitAsText()
		{
			if (toggle1.mode == MultimodeButton.Mode.Selected)
			{
				return toggle1Text.text;
			}

			if (toggle2.mode == MultimodeButton.Mode.Selected)
			{
				return toggle2Text.text;
			}

			return null;
		}

		/// <summary>
		/// Compares case-insensitively against the labels; text that matches neither label leaves
		/// the current selection unchanged.
		/// </summary>
		public void TrySetSelectedUnit(string weightsFormat)
		{
			if (string.Equals(toggle1Text.text, weightsFormat, StringComparison.OrdinalIgnoreCase))
			{
				Select(toggle1);
			}
			
			// Both labels are checked without an else, so if both matched, the second button would
			// end up selected.
			if (string.Equals(toggle2Text.text, weightsFormat, StringComparison.OrdinalIgnoreCase))
			{
				Select(toggle2);
			}
		}
	}
}
