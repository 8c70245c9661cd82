/*
 * Lets the user pick a measurement unit from a row of buttons, each bound to one unit. Awake
 * labels each button with its unit's symbol, wires its click and selects the first unit. A click
 * calls SetValue, which sets each button's mode and text color, and then raises OnValueChange.
 * Each TextMeshPro text, the title and every button label, is disabled and copied into a legacy
 * Text child of its own parent. That copy takes the source's rect and is refreshed on enable,
 * every LateUpdate and each SetValue.
 */
using System;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using BelnoMex.Common;
using BelnoMex.UI.Extensions;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.Theme;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BelnoMex.UI.WindowParts.Width270
{
	public class MeasurementUnitSwitcher : BaseWindowPart, IUXManipulator<MeasurementUnits>
	{
		public event ValueChanged<MeasurementUnits> OnValueChange;
		public event Action<IUXManipulator<MeasurementUnits>> OnManipulatorRelease;

		/// <summary>
		/// Fallbacks are found by this name under the source text's parent, so two source texts
		/// under one parent share one fallback child.
		/// </summary>
		private const string FallbackTextName = "Unity6FallbackText";
		private static Color NormalTextColor => ThemeColors.AccentText;
		private static Color SelectedTextColor => ThemeColors.TextOnPrimary;

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private Font fallbackFont;
		[SerializeField] private MeasurementUnitButton[] buttons;
		[Serializable]
		private struct MeasurementUnitButton
		{
			public MultimodeButton button;
			public MeasurementUnits unit;
			public TextMeshProUGUI buttonText;
		}

		private MeasurementUnits currentUnit;
		/// <summary>
		/// Separates "nothing selected yet" from the enum's default value, so no button gets the
		/// selected color before SetValue runs.
		/// </summary>
		private bool hasCurrentUnit;

		protected override void Awake()
		{
			base.Awake();
			foreach (var button in buttons)
			{
				// The unit is copied to a local so that each click listener captures its own
				// button's unit.
				var unit = button.unit;
				if (button.buttonText != null)
					button.buttonText.text = unit.GetSymbol();
				if (button.button != null)
					button.button.onClick.AddListener(() => OnMeasureButtonClick(unit));
			}
			// With an empty array nothing is selected until SetValue is called from outside.
			if (buttons.Length > 0)
				SetValue(buttons[0].unit);
		}

		public void SetManipulatorName(LocalizationKey textKey)
		{
			if (titleText != null)
				titleText.text = IxvoNo.Core_old.GetLocalization().Localize(textKey);
		}

		private void OnEnable()
		{
			ApplyTextVisibility();
		}

		private void LateUpdate()
		{
			ApplyTextVisibility();
		}

		public void SetValueName(string valueName)
		{
				
		}

		public void SetValue(MeasurementUnits unit)
		{
			currentUnit = unit;
			hasCurrentUnit = true;
			foreach (var button in buttons)
			{
				// Any button whose unit matches exactly is selected, so buttons that share a unit
				// are all highlighted together.
				var isCurrent = unit == button.unit;
				if (button.button != null)
					button.button.SetMode(isCurrent ? MultimodeButton.Mode.Selected : MultimodeButton.Mode.Normal);
				ApplyButtonTextVisibility(button, isCurrent);
			}
		}

		private void OnMeasureButtonClick(MeasurementUnits unit)
		{
			SetValue(unit);
			OnValueChange.Invoke(unit, true);
		}

		public override void Release()
		{
			OnManipulatorRelease?.Invoke(this);
			base.Release();
		}

		private void ApplyTextVisibility()
		{
			if (this == null)
				return;

			// The title always uses the normal color, and button labels use the selected color
			// only for the current unit.
			ApplyTextComponentVisibility(titleText, NormalTextColor);

			if (buttons == null)
				return;

			foreach (var button in buttons)
			{
				ApplyButtonTextVisibility(button, hasCurrentUnit && button.unit == currentUnit);
			}
		}

		private void ApplyButtonTextVisibility(MeasurementUnitButton button, bool isSelected)
		{
			ApplyTextComponentVisibility(button.buttonText, isSelected ? SelectedTextColor : NormalTextColor);
		}

		private void ApplyTextComponentVisibility(TextMeshProUGUI textComponent, Color color)
		{
			if (textComponent == null)
				return;

			var fallback = EnsureFallbackText(textComponent);
			if (fallback == null)
				return;

			// The source is disabled only after a fallback exists, so a text with no parent stays
			// visible as TextMeshPro.
			textComponent.raycastTarget = false;
			textComponent.enabled = false;

			fallback.gameObject.SetActive(true);
			fallback.enabled = true;
			fallback.raycastTarget = false;
			// The text is copied on every call, so later edits to the disabled source still show.
			fallback.text = textComponent.text;
			fallback.color = color;
			fallback.canvasRenderer.SetColor(color);
			fallback.canvasRenderer.SetAlpha(1f);
			ConfigureFallbackRect(fallback.rectTransform, textComponent.rectTransform);

			var fallbackTransform = fallback.transform;
			var parent = fallbackTransform.parent;
			// The sibling order is changed only when the fallback is not already last, which
			// avoids a hierarchy change every frame.
			if (parent != null && fallbackTransform.GetSiblingIndex() != parent.childCount - 1)
				fallbackTransform.SetAsLastSibling();
		}

		private Text EnsureFallbackText(TextMeshProUGUI sourceText)
		{
			var parent = sourceText.transform.parent;
			if (parent == null)
				return null;

			Text fallback = null;
			var existing = parent.Find(FallbackTextName);
			if (existing != null)
				fallback = existing.GetComponent<Text>();

			if (fallback == null)
			{
				// The new child goes on the parent's layer and is parented with worldPositionStays
				// false.
				var go = new GameObject(FallbackTextName, typeof(RectTransform), typeof(CanvasRenderer))
				{
					layer = parent.gameObject.layer
				};
				go.transform.SetParent(parent, false);
				fallback = go.AddComponent<Text>();
			}

			fallback.font = ResolveFallbackFont();
			fallback.fontSize = Mathf.RoundToInt(sourceText.fontSize);
			fallback.resizeTextForBestFit = true;
			fallback.resizeTextMinSize = 12;
			// Example: a source size of 10.6 gives font size 11, best fit between 12 and 12. A
			// size of 24 gives best fit between 12 and 24.
			fallback.resizeTextMaxSize = Mathf.Max(12, Mathf.RoundToInt(sourceText.fontSize));
			fallback.alignment = TextAnchor.MiddleCenter;
			fallback.horizontalOverflow = HorizontalWrapMode.Wrap;
			fallback.verticalOverflow = VerticalWrapMode.Truncate;
			fallback.supportRichText = true;

			return fallback;
		}

		private static void ConfigureFallbackRect(RectTransform fallbackRect, RectTransform sourceRect)
		{
			if (fallbackRect == null || sourceRect == null)
				return;

			// The fallback is a sibling of the source, so copying anchors, pivot, position and
			// sizeDelta puts it in the same rect. Rotation and scale are reset, not copied.
			fallbackRect.anchorMin = sourceRect.anchorMin;
			fallbackRect.anchorMax = sourceRect.anchorMax;
			fallbackRect.pivot = sourceRect.pivot;
			fallbackRect.anchoredPosition = sourceRect.anchoredPosition;
			fallbackRect.sizeDelta = sourceRect.sizeDelta;
			fallbackRect.localRotation = Quaternion.identity;
			fallbackRect.localScale = Vector3.one;
		}

		private Font ResolveFallbackFont()
		{
			if (fallbackFont != null)
				return fallbackFont;

			return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
		}
	}
}
