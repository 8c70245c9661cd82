/*
 * Maps a saved float option onto a transform's local position between two fixed points. ValueFloat
 * stores the raw value and places movingTransform by the value's fraction between minValue and
 * maxValue. It then starts a one-second countdown, after which Update asks the snapping controller
 * to recalculate neighbours. Awake applies defaultValue, and saved strings that fail to parse fall
 * back to it as well.
 */
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using static IxvoNo.uGUIForms.Controls.SliderControl;
using BelnoMex.Core;
using UnityEngine;


namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionMover : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public SliderControlModes SliderMode;

        public Transform movingTransform;

        public Vector3 localPositionStart;

        public float defaultValue = 0.5f;
        public float minValue;

        public float maxValue = 1f;

        public float MinValue => minValue;
        public float MaxValue => maxValue;

        public Vector3 localPositionEnd;

        float currentValue;

        protected override void Awake() {
            base.Awake();
            if (movingTransform == null) {
                Debug.LogError("Missing Transform or 'Discrete Animation' component");
                return;
            }

            ValueFloat = defaultValue;
        }

        public float ValueFloat
        {
            get => currentValue;
            set
            {
                currentValue = value;


                // InverseLerp clamps to 0..1, so values outside the range pin the transform to an
                // end while currentValue keeps the raw number. Example: minValue 0, maxValue 2 and
                // value 0.5 place it a quarter of the way from start to end.
                var p = Mathf.InverseLerp(minValue, maxValue, value);

                movingTransform.localPosition = Vector3.Lerp(localPositionStart, localPositionEnd, p);
                // Each new value restarts the countdown, so a run of changes triggers one
                // recalculation about a second after the last.
                timeLeftBeforeClampsUpdate = 1;
            }
        }

        float? timeLeftBeforeClampsUpdate;

        protected override void Update() {
            base.Update();
            if (timeLeftBeforeClampsUpdate != null) {
                timeLeftBeforeClampsUpdate -= Time.deltaTime;
                if (timeLeftBeforeClampsUpdate < 0) {
                    timeLeftBeforeClampsUpdate = null;
                    SnappingController.ScheduleNeighboursRecalculation();
                }
            }
        }

        protected override string GetValue() {
            return Serializator.FloatToString(ValueFloat);
        }

        protected override void SetValue(string newValue) {
            if (Serializator.TryStringToFloat(newValue, out var value))
                ValueFloat = value;
            else
                ValueFloat = defaultValue;
        }
    }
}
