using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.ExtendedComponents
{
    /// <summary>
    /// An input field for a number. The entered text is read as a number (a point or a comma before the decimals), kept
    /// within [minValue, maxValue], shown back and raised through onEndEditAsNumeric; text that is no number brings the last
    /// value back. SetValue shows a value without raising the event; OverrideDisplayValue shows another number in its place.
    /// </summary>
    public class NumericInputField : InputField
    {
        [Serializable]
        public class EndEditAsNumericEvent : UnityEvent<float> { }

        public float minValue = float.MinValue;
        public float maxValue = float.MaxValue;

        [SerializeField] private string displayFormat = "0.###";
        [SerializeField] private EndEditAsNumericEvent m_OnEndEditAsNumeric = new EndEditAsNumericEvent();

        private float currentValue;

        public EndEditAsNumericEvent onEndEditAsNumeric => m_OnEndEditAsNumeric;

        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake, so it replaces whatever content type the inspector holds.
            contentType = ContentType.DecimalNumber;
            onEndEdit.AddListener(OnEndEditText);
        }

        /// <summary>Shows the value; the listeners are not told.</summary>
        public void SetValue(float value)
        {
            currentValue = value;
            ShowNumber(currentValue);
        }

        /// <summary>Shows another number than the value (a step's own display value); the value itself stays.</summary>
        public void OverrideDisplayValue(float displayValue)
        {
            ShowNumber(displayValue);
        }

        private void OnEndEditText(string enteredText)
        {
            if (!TryParse(enteredText, out float enteredValue))
            {
                // currentValue starts at 0, so unreadable text before any SetValue shows 0.
                ShowNumber(currentValue);
                return;
            }

            // Bounds may be given either way round: with minValue 10 and maxValue 0, an entry of
            // 15 becomes 10.
            currentValue = Mathf.Clamp(enteredValue, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
            ShowNumber(currentValue);
            // Raised after the text is rewritten, so a listener that calls OverrideDisplayValue
            // decides what finally shows.
            m_OnEndEditAsNumeric.Invoke(currentValue);
        }

        private void ShowNumber(float number)
        {
            // Invariant culture always writes a point; with "0.###", 2.34567 shows as 2.346 and 5
            // as 5.
            text = number.ToString(string.IsNullOrEmpty(displayFormat) ? "0.###" : displayFormat, CultureInfo.InvariantCulture);
        }

        private static bool TryParse(string enteredText, out float value)
        {
            value = 0f;
            if (string.IsNullOrWhiteSpace(enteredText))
                return false;

            // A comma is always the decimal mark: "1,5" reads 1.5 and "1,000" reads 1.
            string normalized = enteredText.Trim().Replace(',', '.');
            if (!float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;

            // NaN and infinities that parse are refused, so they never reach the clamp or the
            // listeners.
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
