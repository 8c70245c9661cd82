/*
 * Shows a label and value on one button and lets the user change the value through an options
 * popup. Awake hooks the press handler, which opens OptionsListPopup with the list given to
 * SetItems and marks the current option. When an option is picked, the handler stores it with
 * SetValue, raises OnValueChange and reactivates the button. A cancel only reactivates it. For
 * display, the three TextMeshPro fields are disabled and used only as text storage, and their
 * combined text is drawn by one legacy Text child. That child is found by name or created, then
 * refreshed on enable, after each setter and in every LateUpdate.
 */
using System;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.Theme;
using BelnoMex.UI.Windows;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BelnoMex.UI.WindowParts.Width270
{
	public class MaterialSelector : BaseButton, IUXManipulatorListOfItems<OptionSelectorEntry>
	{
		public event Action<IUXManipulator<OptionSelectorEntry>> OnManipulatorRelease;
		public event ValueChanged<OptionSelectorEntry> OnValueChange;

		/// <summary>
		/// The fallback child is found again by this name with transform.Find, so an existing child
		/// with this name is reused rather than duplicated.
		/// </summary>
		private const string FallbackTextName = "Unity6FallbackText";

		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private TextMeshProUGUI separatorText;
		[SerializeField] private TextMeshProUGUI valueText;
		[SerializeField] private Font fallbackFont;
		/// <summary>
		/// Set by SetValue; its optionId tells the popup which option to mark as current.
		/// </summary>
		private OptionSelectorEntry currentValue;
		private Text fallbackText;
		private static Color NormalTextColor => ThemeColors.AccentText;

		private ListOfItemsOnDemand<OptionSelectorEntry> listOfMaterials;

		protected override void Awake()
		{
			base.Awake();
			OnButtonPressed += MaterialSelectorButtonPressed;
		}

		private void OnEnable()
		{
			ApplyTextVisibility();
		}

		private void LateUpdate()
		{
			// Reapplied every frame, so any text assigned to the TextMeshPro fields earlier in the
			// frame is mirrored and those fields stay disabled.
			ApplyTextVisibility();
		}

		private void MaterialSelectorButtonPressed()
		{
			// Handlers are attached to the popup instance inside the Show callback, and both the
			// select and the cancel paths end with Reactivate.
			Core.UIController.Show<OptionsListPopup>(popup =>
			{
				popup.Init(listOfMaterials);
				popup.SetCurrentOption(currentValue.optionId);
				popup.OnOptionSelected += option =>
				{
					SetValue(option);
					OnValueChange.Invoke(option, true);
					Reactivate();
				};
				popup.OnOptionSelectCancelled += () =>
				{
					Reactivate();
				};
			});
		}

		public void SetItems(ListOfItemsOnDemand<OptionSelectorEntry> listOfItems)
		{
			listOfMaterials = listOfItems;
		}

		public void SetManipulatorName(LocalizationKey textKey)
		{
			if (nameText != null)
				nameText.text = IxvoNo.Core_old.GetLocalization().Localize(textKey);
			ApplyTextVisibility();
		}

		public void SetValue(OptionSelectorEntry value)
		{
			currentValue = value;
			if (valueText != null)
				valueText.text = IxvoNo.Core_old.GetLocalization().Localize(value.nameKey);
			ApplyTextVisibility();
		}

		public void SetValueName(string valueName)
		{
				
		}

		public override void Release()
		{
			// Listeners are told before the base release runs.
			OnManipulatorRelease?.Invoke(this);
			base.Release();
		}

		private void ApplyTextVisibility()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// the method does nothing after destruction.
			if (this == null)
				return;

			HideMigratedTextComponent(nameText);
			HideMigratedTextComponent(separatorText);
			HideMigratedTextComponent(valueText);

			var fallback = EnsureFallbackText();
			if (fallback == null)
				return;

			fallback.gameObject.SetActive(true);
			fallback.enabled = true;
			fallback.raycastTarget = false;
			fallback.text = BuildFallbackText();
			fallback.color = NormalTextColor;
			// Color is set on both the graphic and its CanvasRenderer, and alpha is forced to 1,
			// which overrides any color or alpha already on the renderer.
			fallback.canvasRenderer.SetColor(NormalTextColor);
			fallback.canvasRenderer.SetAlpha(1f);
			ConfigureFallbackRect(fallback.rectTransform);
			// Unity UI draws later siblings on top, so the fallback is drawn over the other
			// children.
			fallback.transform.SetAsLastSibling();
		}

		private static void HideMigratedTextComponent(TextMeshProUGUI textComponent)
		{
			if (textComponent == null)
				return;

			textComponent.raycastTarget = false;
			textComponent.enabled = false;
		}

		/// <summary>
		/// Example: name "Material", separator ":" and value "Steel" give "Material: Steel". A
		/// blank value gives just the label, and a blank label gives just the value. A missing
		/// separatorText defaults to ":".
		/// </summary>
		private string BuildFallbackText()
		{
			var label = nameText != null ? nameText.text : string.Empty;
			var separator = separatorText != null ? separatorText.text : ":";
			var value = valueText != null ? valueText.text : string.Empty;

			if (string.IsNullOrWhiteSpace(value))
				return label;

			return string.IsNullOrWhiteSpace(label)
				? value
				: label + separator + " " + value;
		}

		private Text EnsureFallbackText()
		{
			if (this == null)
				return null;

			// Looks the child up by name only when nothing is cached, for example on the first
			// call or after the child was destroyed.
			if (fallbackText == null)
			{
				var existing = transform.Find(FallbackTextName);
				fallbackText = existing != null ? existing.GetComponent<Text>() : null;
			}

			if (fallbackText == null)
			{
				// worldPositionStays is false, so the new child keeps plain local layout values
				// under this button and shares its layer.
				var go = new GameObject(FallbackTextName, typeof(RectTransform), typeof(CanvasRenderer));
				go.layer = gameObject.layer;
				go.transform.SetParent(transform, false);
				fallbackText = go.AddComponent<Text>();
			}

			fallbackText.font = ResolveFallbackFont();
			// Size comes from valueText, for example 20.4 rounds to 20, or 18 if valueText is
			// missing. Best fit can shrink it to 10, and the max is at least 12.
			var fontSize = Mathf.RoundToInt(valueText != null ? valueText.fontSize : 18f);
			fallbackText.fontSize = fontSize;
			fallbackText.resizeTextForBestFit = true;
			fallbackText.resizeTextMinSize = 10;
			fallbackText.resizeTextMaxSize = Mathf.Max(12, fontSize);
			fallbackText.alignment = TextAnchor.MiddleLeft;
			fallbackText.horizontalOverflow = HorizontalWrapMode.Wrap;
			fallbackText.verticalOverflow = VerticalWrapMode.Truncate;
			fallbackText.supportRichText = true;
			fallbackText.lineSpacing = 0.95f;

			return fallbackText;
		}

		private static void ConfigureFallbackRect(RectTransform fallbackRect)
		{
			if (fallbackRect == null)
				return;

			fallbackRect.anchorMin = Vector2.zero;
			fallbackRect.anchorMax = Vector2.one;
			fallbackRect.pivot = new Vector2(0.5f, 0.5f);
			fallbackRect.anchoredPosition = Vector2.zero;
			// Fills the parent minus 10 units on the left, 56 on the right and 4 at the top and
			// bottom.
			fallbackRect.offsetMin = new Vector2(10f, 4f);
			fallbackRect.offsetMax = new Vector2(-56f, -4f);
			fallbackRect.localRotation = Quaternion.identity;
			fallbackRect.localScale = Vector3.one;
		}

		private Font ResolveFallbackFont()
		{
			if (fallbackFont != null)
				return fallbackFont;

			// Unity's built-in font is used when no font was assigned in the inspector.
			return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
		}
	}
}
