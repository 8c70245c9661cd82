/*
 * Labeled slider window part that keeps a slider control and a numeric input field in step. It
 * reports through OnValueChange with a flag that says whether the change is final. Dragging
 * reports non-final values; pointer release or a finished edit reports a final one. Each side's
 * value is mirrored onto the other under a guard flag, so mirroring raises no event, and every
 * value is clamped and snapped to the step. The title and unit labels are shown through generated
 * legacy Text siblings in the theme color, refreshed on enable and every LateUpdate, while the
 * originals are hidden.
 */
using IxvoNo;
using IxvoNo.DTS.Enums;
using IxvoNo.ExtendedComponents;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BelnoMex.UI.Interfaces;
using IxvonoSliderControl = BelnoMex.UI.Extensions.Slider;

namespace BelnoMex.UI.WindowParts.Width270
{
    public class Slider : BaseWindowPart, IUXManipulatorRanged<float>
    {
        /// <summary>
        /// The same name is used to create the generated text object and to find it again, so later
        /// passes reuse it instead of creating another.
        /// </summary>
        private const string FallbackTextName = "Unity6FallbackText";

        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI unitSymbolText;
        [SerializeField] private NumericInputField valueInput;
        [SerializeField] private IxvonoSliderControl slider;
        [SerializeField] private Font fallbackFont;

        public event Action<IUXManipulator<float>> OnManipulatorRelease;
        public event ValueChanged<float> OnValueChange;

        /// <summary>
        /// Read through ThemeColors on each use, so a changed theme appears on the next refresh.
        /// </summary>
        private static Color NormalTextColor => Theme.ThemeColors.AccentText;
        private bool ignoreApplyValue;
        private float minValue;
        /// <summary>
        /// Until SetRange is called, values are limited to 0 through 1 in steps of 0.1.
        /// </summary>
        private float maxValue = 1;
        private float valueChangeStep = 0.1f;

        private void OnEnable()
        {
            ApplyTextVisibility();
        }

        private void LateUpdate()
        {
            ApplyTextVisibility();
        }

        public void SetManipulatorName(LocalizationKey textKey)
        {
            if (titleText != null)
            {
                titleText.text = Core_old.GetLocalization().Localize(textKey);
            }

            ApplyTextVisibility();
        }

        public void SetValueName(string valueName)
        {
            if (unitSymbolText != null)
            {
                unitSymbolText.text = valueName;
            }

            ApplyTextVisibility();
        }

        /// <summary>
        /// Listeners are wired in this order. A slider change reports a non-final value, then
        /// mirrors into the input. A slider release reports a final value. An ended edit reports a
        /// final value, then mirrors into the slider.
        /// </summary>
        public void SetRange(
            float minValue,
            float maxValue,
            float valueChangeStep
        )
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.valueChangeStep = valueChangeStep;

            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.onValueChanged.AddListener(ApplyValueNoFinish);
            slider.onValueChangedFinally.AddListener(ApplyValueWithFinish);
            // Added after ApplyValueNoFinish, so a drag value is reported before the input field
            // is updated.
            slider.onValueChanged.AddListener(ApplyValueSilentlyToValueInput);

            valueInput.minValue = minValue;
            valueInput.maxValue = maxValue;
            valueInput.onEndEditAsNumeric.AddListener(ApplyValueWithFinish);
            valueInput.onEndEditAsNumeric.AddListener(ApplyValueSilentlyToSlider);
        }

        /// <summary>
        /// Both writes run under ignoreApplyValue, so setting the value from code raises no
        /// OnValueChange.
        /// </summary>
        public void SetValue(float value)
        {
            ApplyValueSilentlyToSlider(value);
            ApplyValueSilentlyToValueInput(value);
        }

        private void ApplyValueNoFinish(float rawValue)
        {
            ApplyValue(rawValue, false);
        }

        private void ApplyValueWithFinish(float rawValue)
        {
            ApplyValue(rawValue, true);
        }

        private void ApplyValueSilentlyToSlider(float rawValue)
        {
            // While set, ApplyValue returns early. The slider write also reaches the last slider
            // listener, ApplyValueSilentlyToValueInput, which clears the flag when it exits; a
            // listener registered after it would therefore not be silenced.
            ignoreApplyValue = true;
            slider.value = ValidateValue(rawValue);
            ignoreApplyValue = false;
        }

        private void ApplyValueSilentlyToValueInput(float rawValue)
        {
            ignoreApplyValue = true;
            valueInput.SetValue(ValidateValue(rawValue));
            ignoreApplyValue = false;
        }

        private void ApplyValue(float rawValue, bool withFinish)
        {
            if (ignoreApplyValue)
            {
                return;
            }

            // There is no null check here, so OnValueChange needs a subscriber before the first
            // reported change.
            OnValueChange(ValidateValue(rawValue), withFinish);
        }

        private float ValidateValue(float value)
        {
            // Clamps first, then snaps to the nearest multiple of the step counted from zero, not
            // from minValue. With range 0 to 1 and step 0.25, 0.6 gives 2.4, rounded to 2, so 0.5.
            // With range 0.1 to 1 and step 0.25, 0.1 gives 0.4, rounded to 0, so 0, below the
            // minimum. A step of zero yields NaN.
            value = Mathf.Clamp(value, minValue, maxValue);
            value = Mathf.Round(value / valueChangeStep) * valueChangeStep;

            return value;
        }

        public override void Release()
        {
            base.Release();
            // Listeners hear of the release only after the base class has done its own release.
            OnManipulatorRelease?.Invoke(this);
        }

        private void ApplyTextVisibility()
        {
            // Unity's overloaded equality is true for a destroyed component, so a LateUpdate or
            // setter call after destruction does nothing.
            if (this == null)
            {
                return;
            }

            ApplyTextComponentVisibility(titleText, NormalTextColor);
            ApplyTextComponentVisibility(unitSymbolText, NormalTextColor);
        }

        private void ApplyTextComponentVisibility(TextMeshProUGUI textComponent, Color color)
        {
            if (textComponent == null)
            {
                return;
            }

            // The fallback lives under the label's parent, so a label with no parent is left
            // untouched.
            Text fallbackText = EnsureFallbackText(textComponent);
            if (fallbackText == null)
            {
                return;
            }

            // The original label is disabled and stops catching raycasts, while the fallback
            // carries its text in the theme color at full alpha.
            textComponent.raycastTarget = false;
            textComponent.enabled = false;
            fallbackText.gameObject.SetActive(true);
            fallbackText.enabled = true;
            fallbackText.raycastTarget = false;
            fallbackText.text = textComponent.text;
            fallbackText.color = color;
            // The renderer's own color and alpha are also set, replacing any value a previous
            // change left on the renderer itself.
            fallbackText.canvasRenderer.SetColor(color);
            fallbackText.canvasRenderer.SetAlpha(1.0f);
            ConfigureFallbackRect(fallbackText.rectTransform, textComponent.rectTransform);

            Transform fallbackTransform = fallbackText.transform;
            Transform parent = fallbackTransform.parent;
            // As last sibling it draws above the other children; the index check avoids reordering
            // when it is already last.
            if (parent != null && fallbackTransform.GetSiblingIndex() != (parent.childCount - 1))
            {
                fallbackTransform.SetAsLastSibling();
            }
        }

        private Text EnsureFallbackText(TextMeshProUGUI sourceText)
        {
            Transform parent = sourceText.transform.parent;
            if (parent == null)
            {
                return null;
            }

            Text fallbackText = null;
            // Reuses an object of this name under the same parent. If that object has no Text
            // component, a new object with the same name is created.
            Transform fallbackTransform = parent.Find(FallbackTextName);
            if (fallbackTransform != null)
            {
                fallbackText = fallbackTransform.GetComponent<Text>();
            }

            if (fallbackText == null)
            {
                // The layer is copied from the parent, so the new object is drawn by the same
                // cameras.
                GameObject fallbackObject = new GameObject(FallbackTextName, typeof(RectTransform), typeof(CanvasRenderer))
                {
                    layer = parent.gameObject.layer
                };
                fallbackObject.transform.SetParent(parent, false);
                fallbackText = fallbackObject.AddComponent<Text>();
            }

            // Font settings are reapplied on every call, so they follow the source label. A
            // 30-point label gives size 30 with best fit between 12 and 30. A 10-point label gives
            // size 10 with a best-fit range of 12 to 12.
            fallbackText.font = ResolveFallbackFont();
            fallbackText.fontSize = Mathf.RoundToInt(sourceText.fontSize);
            fallbackText.resizeTextForBestFit = true;
            fallbackText.resizeTextMinSize = 12;
            fallbackText.resizeTextMaxSize = Mathf.Max(12, Mathf.RoundToInt(sourceText.fontSize));
            fallbackText.alignment = TextAnchor.MiddleLeft;
            fallbackText.horizontalOverflow = HorizontalWrapMode.Wrap;
            fallbackText.verticalOverflow = VerticalWrapMode.Truncate;
            fallbackText.supportRichText = true;

            return fallbackText;
        }

        private static void ConfigureFallbackRect(RectTransform fallbackRect, RectTransform sourceRect)
        {
            if (fallbackRect == null || sourceRect == null)
            {
                return;
            }

            // Copies anchors, pivot, position and size so the fallback covers the label's
            // rectangle, with rotation and scale reset.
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
            {
                return fallbackFont;
            }

            // Unity's built-in legacy runtime font is used when no font is assigned.
            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
    }
}
