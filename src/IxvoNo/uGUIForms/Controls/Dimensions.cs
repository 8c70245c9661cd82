/*
 * Shows up to three numeric fields for width, height and depth, one for each axis flagged in the
 * allowed-axis mask, and reports edited sizes through a callback. Values arrive and leave in base
 * length units. Initialize divides them by the chosen measurement unit's length for display and
 * multiplies them back before each callback. All three edit listeners write into one shared
 * captured vector, so each report carries the latest value of every axis.
 */
using IxvoNo.DTS.Enums;
using BelnoMex.Common;
using System;
using IxvoNo.ExtendedComponents;
using IxvoNo.Data.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BelnoMex.UI.Theme;

namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class Dimensions : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text subtitle;
        /// <summary>
        /// Root objects toggled per axis, so axes outside the allowed mask are hidden entirely.
        /// </summary>
        public GameObject inputXroot;
        public GameObject inputYroot;
        public GameObject inputZroot;
        public NumericInputField inputX;
        public NumericInputField inputY;
        public NumericInputField inputZ;
        public TMP_Text inputXUnitSymbol;
        public TMP_Text inputYUnitSymbol;
        public TMP_Text inputZUnitSymbol;
        public TMP_Text inputXLabel;
        public TMP_Text inputYLabel;
        public TMP_Text inputZLabel;

        protected override TMP_Text MainTextLabel => subtitle;

        //=== METHODS ==================================
        public void Initialize(Vector3 currentDimensions, Vector3 minDimensions, Vector3 maxDimensions,
                               AxisUsed axisCanBeChanged, Guid currentMeasureUnitId,
                               Action<Vector3> onDimensionsChanged) {
            // HasFlag tests single bits of the mask; for example, a mask holding X and Z hides the
            // Y row and leaves its field unset.
            bool hasX = axisCanBeChanged.HasFlag(AxisUsed.X);
            bool hasY = axisCanBeChanged.HasFlag(AxisUsed.Y);
            bool hasZ = axisCanBeChanged.HasFlag(AxisUsed.Z);
            inputXroot.SetActive(hasX);
            inputYroot.SetActive(hasY);
            inputZroot.SetActive(hasZ);

            Localize(inputXLabel, LocalizationKey.Width);
            Localize(inputYLabel, LocalizationKey.Height);
            Localize(inputZLabel, LocalizationKey.Depth);
            // ApplyLabelColor skips null entries, so unassigned labels or unit symbols are
            // allowed.
            ApplyLabelColor(inputXLabel, inputYLabel, inputZLabel,
                            inputXUnitSymbol, inputYUnitSymbol, inputZUnitSymbol);

            MeasurementUnits measureUnit = currentMeasureUnitId.FromGuid();
            string measuringSystemName = measureUnit.GetSymbol();
            // Converts to display units: if GetUnitLength returned 0.5, a size of 2 shows as 4,
            // and the limits scale the same way.
            currentDimensions /= measureUnit.GetUnitLength();
            minDimensions /= measureUnit.GetUnitLength();
            maxDimensions /= measureUnit.GetUnitLength();

            if (hasX) {
                inputX.minValue = minDimensions.x;
                inputX.maxValue = maxDimensions.x;
                inputX.SetValue(currentDimensions.x);
                inputXUnitSymbol.text = measuringSystemName;

                // The lambda updates the captured currentDimensions, which the Y and Z lambdas
                // share, so editing X and then Y reports both edits. The vector is scaled back, so
                // an entry of 3 with unit length 0.5 reports 1.5.
                inputX.onEndEditAsNumeric.AddListener(
                    (newX) => {
                        currentDimensions.x = newX;
                        onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                    });
            }

            if (hasY) {
                inputY.minValue = minDimensions.y;
                inputY.maxValue = maxDimensions.y;
                inputY.SetValue(currentDimensions.y);
                inputYUnitSymbol.text = measuringSystemName;

                inputY.onEndEditAsNumeric.AddListener(
                    (newY) => {
                        currentDimensions.y = newY;
                        onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                    });
            }

            if (hasZ) {
                inputZ.minValue = minDimensions.z;
                inputZ.maxValue = maxDimensions.z;
                inputZ.SetValue(currentDimensions.z);
                inputZUnitSymbol.text = measuringSystemName;

                inputZ.onEndEditAsNumeric.AddListener(
                    (newZ) => {
                        currentDimensions.z = newZ;
                        onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                    });
            }
        }

        /// <summary>
        /// Gives every non-null label the theme's accent text color.
        /// </summary>
        private static void ApplyLabelColor(params TMP_Text[] labels) {
            foreach (TMP_Text label in labels) {
                if (label != null) {
                    label.color = ThemeColors.AccentText;
                }
            }
        }

        private void ClearListeners(NumericInputField input) {
            input.onEndEditAsNumeric.RemoveAllListeners();
        }
    }
}
