/*
 * Shows one selectable option with a title and an optional preview image, identified by OptionId.
 * Init stores the id, shows the localized title or the raw key when the result is blank, and shows
 * the preview only when a sprite is given. SetMode records the mode, passes it to the base and
 * recolors the title. The title is drawn by a legacy Text child of this button that fills it, with
 * extra left padding while the preview is visible. It is refreshed on enable, after Init and
 * SetMode, and every LateUpdate.
 */
using IxvoNo.DTS.Localization;
using BelnoMex.UI.Extensions;
using BelnoMex.UI.Theme;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BelnoMex.UI.WindowParts.Width270
{
	public class OptionWithPreviewButton : BaseMultimodeButton
	{
		private const string FallbackTextName = "Unity6FallbackText";
		private static Color NormalTextColor => ThemeColors.AccentText;
		private static Color SelectedTextColor => ThemeColors.TextOnPrimary;

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private Font fallbackFont;
		[SerializeField] private Image previewImage;
		/// <summary>
		/// The title kept here is the one the fallback shows, so it does not need the disabled
		/// titleText.
		/// </summary>
		private string currentTitleText = string.Empty;
		/// <summary>
		/// Only Selected changes the text color, and every other mode uses the normal color.
		/// </summary>
		private MultimodeButton.Mode currentMode;
		private Text fallbackTitleText;
		public string OptionId { get; private set; }

		private void OnEnable()
		{
			ApplyTextVisibility();
		}

		private void LateUpdate()
		{
			ApplyTextVisibility();
		}

		public void Init(string optionId, string localizationKey, Sprite previewSprite)
		{
			OptionId = optionId;
			currentMode = MultimodeButton.Mode.Normal;

			if (titleText != null)
			{
				var localized = IxvoNo.Core_old.GetLocalization()
					.Localize(new LocalizationKeyKeeper(localizationKey));
				// Example: if localizing the key returns an empty or whitespace string, the key
				// itself is shown.
				currentTitleText = string.IsNullOrWhiteSpace(localized) ? localizationKey : localized;
				titleText.text = currentTitleText;
			}
			else
			{
				// With no titleText the key is shown as is, not localized.
				currentTitleText = localizationKey;
			}

			if (previewImage != null)
			{
				previewImage.sprite = previewSprite;
				// A null sprite hides the image, which also shrinks the title's left padding from
				// 85 to 8.
				previewImage.gameObject.SetActive(previewSprite != null);
			}
			ApplyTextVisibility();
		}

		public void SetMode(MultimodeButton.Mode mode)
		{
			// Stored before the base call so that ApplyTextVisibility picks the color for the new
			// mode.
			currentMode = mode;
			base.SetMode(mode);
			ApplyTextVisibility();
		}

		private void ApplyTextVisibility()
		{
			if (this == null)
				return;

			var fallback = EnsureFallbackTitleText();
			if (fallback == null)
				return;

			if (titleText != null)
			{
				titleText.raycastTarget = false;
				// titleText is disabled only once a fallback exists.
				titleText.enabled = false;
			}

			fallback.gameObject.SetActive(true);
			fallback.enabled = true;
			fallback.raycastTarget = false;
			fallback.text = currentTitleText;
			fallback.color = currentMode == MultimodeButton.Mode.Selected
				? SelectedTextColor
				: NormalTextColor;
			fallback.canvasRenderer.SetColor(fallback.color);
			fallback.canvasRenderer.SetAlpha(1f);
			ConfigureFallbackRect(fallback.rectTransform);

			var fallbackTransform = fallback.transform;
			var parent = fallbackTransform.parent;
			if (parent != null && fallbackTransform.GetSiblingIndex() != parent.childCount - 1)
				fallbackTransform.SetAsLastSibling();
		}

		private Text EnsureFallbackTitleText()
		{
			if (this == null)
				return null;

			// After the first lookup the cached child is returned at once, so the font and size
			// settings below are applied only when it is first resolved.
			if (fallbackTitleText != null)
				return fallbackTitleText;

			var existing = transform.Find(FallbackTextName);
			if (existing != null)
				fallbackTitleText = existing.GetComponent<Text>();

			if (fallbackTitleText == null)
			{
				var go = new GameObject(FallbackTextName, typeof(RectTransform), typeof(CanvasRenderer));
				go.layer = gameObject.layer;
				go.transform.SetParent(transform, false);
				fallbackTitleText = go.AddComponent<Text>();
			}

			fallbackTitleText.font = ResolveFallbackFont();
			// Fixed size 18, which best fit can shrink down to 12.
			fallbackTitleText.fontSize = 18;
			fallbackTitleText.resizeTextForBestFit = true;
			fallbackTitleText.resizeTextMinSize = 12;
			fallbackTitleText.resizeTextMaxSize = 18;
			fallbackTitleText.alignment = TextAnchor.MiddleCenter;
			fallbackTitleText.horizontalOverflow = HorizontalWrapMode.Wrap;
			fallbackTitleText.verticalOverflow = VerticalWrapMode.Truncate;
			fallbackTitleText.supportRichText = true;
			fallbackTitleText.lineSpacing = 0.9f;

			return fallbackTitleText;
		}

		private void ConfigureFallbackRect(RectTransform rectTransform)
		{
			if (rectTransform == null)
				return;

			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.anchoredPosition = Vector2.zero;

			// Because this runs every LateUpdate, the padding follows the preview's own active
			// flag as it changes.
			var leftPadding = previewImage != null && previewImage.gameObject.activeSelf ? 85f : 8f;
			rectTransform.offsetMin = new Vector2(leftPadding, 4f);
			rectTransform.offsetMax = new Vector2(-8f, -4f);
		}

		private Font ResolveFallbackFont()
		{
			if (fallbackFont != null)
				return fallbackFont;

			return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
		}
	}
}
