/*
 * Moves a transform to a saved 3D local position kept inside a vertical cylinder: the height stays
 * between minHeight and maxHeight, and the horizontal distance from the local origin stays at most
 * maxFlatDistance. The value lives in movingTransform.localPosition itself. Each set starts a
 * one-second countdown, after which Update schedules a neighbour recalculation in the snapping
 * controller. Awake applies defaultValue, and a saved string that fails to parse resets to it too.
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
    public class ProductControllerOptionMover3D : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper nameKey;
        public Vector3 defaultValue = Vector3.up;
        public float minHeight;

        public float maxHeight;

        public float maxFlatDistance;
        public AxisUsed axes = AxisUsed.All;
        public SliderControlModes sliderMode;

        public Transform movingTransform;

        public Bounds movableObjectBounds;

        public Transform selectionVisualRoot;


        public Collider hitCollider;


        protected override void Awake() {
            base.Awake();

            if (movingTransform == null) {
                Debug.LogError("Missing Transform component", this);
                return;
            }

            ValueVector3 = defaultValue;
        }

        public Vector3 ValueVector3
        {
            // The getter reads the transform, so moves made by other code show up in the saved
            // value.
            get => movingTransform.localPosition;
            set
            {
                value.y = Mathf.Clamp(value.y, minHeight, maxHeight);
                var flat = new Vector3(value.x, 0, value.z);
                // Example: with maxFlatDistance 1, a value of (3, y, 4) has its flat part scaled
                // to (0.6, 0.8), keeping the direction, while the clamped y is unchanged.
                if (flat.sqrMagnitude > maxFlatDistance * maxFlatDistance) {
                    flat = flat.normalized * maxFlatDistance;
                    value.x = flat.x;
                    value.z = flat.z;
                }

                movingTransform.localPosition = value;
                // Restarting on every set means rapid changes trigger only one recalculation,
                // about a second after the last change.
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
            return Serializator.Vector3ToString(ValueVector3);
        }

        protected override void SetValue(string newValue) {
            if (Serializator.TryStringToVector3(newValue, out var value))
                ValueVector3 = value;
            else
                ValueVector3 = defaultValue;
        }
    }
}
