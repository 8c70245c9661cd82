/*
 * Links a slider and a numeric input field to one value shown in display units. The public Init
 * picks a unit scale and symbol from the mode: percent, the measurement unit's length and symbol,
 * degrees, or none. The private Init divides the range, default and step by that scale and then
 * feeds both controls into one handler. The handler clamps the value, snaps it to the step, syncs
 * the other control without re-triggering itself, and reports the value multiplied back into base
 * units.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using IxvoNo.ExtendedComponents;
using BelnoMex.Common;

namespace IxvoNo.uGUIForms.Controls
{
    public class SliderControl : Base
    {
        
        public enum SliderControlModes
        {
            Degrees,
            Percents,
            Units,
            Numbers,
        }

        public TMP_Text title;
        public NumericInputField valueInput;
        public TMP_Text unitSymbol;
        public Slider slider;

        protected override TMP_Text MainTextLabel => title;

        /// <summary>
        /// Example: Percents with defaultValue 0.25, range 0..1 and step 0.001 becomes display
        /// range 0..100, default 25 and step 0.1, and a displayed 42 is reported as 0.42.
        /// </summary>
        public void Init(float defaultValue, SliderControlModes sliderMode, Guid currentMeasurementUnitId, Action<float> onValueChanged, float minValue = 0.0f, float maxValue = 1f, float stepValue = 0.001f)
        {
            switch (sliderMode)
            {
                case SliderControlModes.Percents:
                    Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 0.01f, "%");
                    break;
                case SliderControlModes.Units:
                    var currentMeasurementUnits = MeasurementUnitsExtensions.FromGuid(currentMeasurementUnitId);
                    Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, currentMeasurementUnits.GetUnitLength(), currentMeasurementUnits.GetSymbol());
                    break;
                case SliderControlModes.Degrees:
                    Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 1f, "°");
                    break;
                default:
                    Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 1f, string.Empty);
                    break;
            }
        }


        void Init(float defaultValue, SliderControlModes sliderMode, Action<float> onValueChanged, float minValue, float maxValue, float stepValue, float currentMeasurementUnitLength, string currentMeasurementUnitSymbol)
        {
            minValue /= currentMeasurementUnitLength;
            maxValue /= currentMeasurementUnitLength;
            defaultValue /= currentMeasurementUnitLength;
            stepValue /= currentMeasurementUnitLength;

            // Declared as null first so the lambda can refer to itself when it removes and re-adds
            // its own listener.
            UnityEngine.Events.UnityAction<float> applyValue = null;
            applyValue = (value) =>
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                // Snaps to a multiple of the step: with step 0.1, 42.37 becomes 42.4.
                value = Mathf.Round(value / stepValue) * stepValue;
                // Each control's listener is removed while its value is set, so the change does
                // not call applyValue again, and is then restored.
                valueInput.onEndEditAsNumeric.RemoveListener(applyValue);
                valueInput.SetValue(value);
                valueInput.onEndEditAsNumeric.AddListener(applyValue);
                slider.onValueChanged.RemoveListener(applyValue);
                slider.value = value;
                slider.onValueChanged.AddListener(applyValue);
                // The reported value is converted back from display units to base units.
                onValueChanged(value * currentMeasurementUnitLength);
            };

            slider.maxValue = maxValue;
            slider.minValue = minValue;
            // Initial values are set before any listener is attached, so setup does not call
            // onValueChanged.
            slider.value = defaultValue;
            slider.onValueChanged.AddListener(applyValue);

            valueInput.minValue = minValue;
            valueInput.maxValue = maxValue;
            valueInput.SetValue(defaultValue);
            valueInput.onEndEditAsNumeric.AddListener(applyValue);

            
            unitSymbol.text = currentMeasurementUnitSymbol;
        }

        /// <summary>
        /// Forwards straight to the input field and leaves the slider unchanged.
        /// </summary>
        public void OverrideDisplayValue(float displayValue)
        {
            valueInput.OverrideDisplayValue(displayValue);
        }
    }
}
