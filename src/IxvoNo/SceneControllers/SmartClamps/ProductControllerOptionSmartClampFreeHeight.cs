/*
 * Holds a smart clamp's height as the local Y of a pivot transform, clamped to
 * MinHeight..MaxHeight. The option reports itself unavailable while the controller has a wall
 * attachment. Setting a value moves the pivot, refreshes any wall attachment and starts a
 * one-second countdown. When that countdown runs out in Update, a neighbours recalculation is
 * scheduled on SnappingController. Every set restarts the countdown, so a burst of changes
 * schedules one recalculation after they stop.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
    using IxvoNo.DTS.Localization;
    using IxvoNo.Helpers;
    using IxvoNo.uGUIForms.Controls;
    using BelnoMex.Core;
    using UnityEngine;

    /// <summary>
    /// Height option for a smart clamp that is currently free or attached to a wall.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampFreeHeight : ProductControllerOptionBase
    {
        /// <summary>
        /// The defaults are in the pivot's local position units; SetValue falls back to
        /// DefaultValue when its input cannot be parsed.
        /// </summary>
        public const float DefaultMinHeight = 0.03048f;
        public const float DefaultHeight = 1.2f;
        public const float DefaultMaxHeight = 3.2f;

        public LocalizationKeyKeeper NameKey = new LocalizationKeyKeeper("Height");
        public SliderControl.SliderControlModes SliderMode = SliderControl.SliderControlModes.Units;
        public float MinHeight = DefaultMinHeight;
        public float MaxHeight = DefaultMaxHeight;
        public float DefaultValue = DefaultHeight;
        public Transform HeightPivot;
        public SmartClampController Controller;

        /// <summary>
        /// Cache for when HeightPivot is missing; the getter and GetValue overwrite it from the
        /// pivot whenever one exists.
        /// </summary>
        private float currentValue = DefaultHeight;
        /// <summary>
        /// Seconds left before neighbours are recalculated; null means no recalculation is pending.
        /// </summary>
        private float? timeLeftBeforeNeighboursUpdate = null;

        /// <summary>
        /// Without a controller the option is always available.
        /// </summary>
        public bool IsAvailable => Controller == null || !Controller.HasWallAttachment;

        public float ValueFloat
        {
            get
            {
                if (HeightPivot != null)
                {
                    // The pivot is the source of truth; with the default range, a local Y of 4.0
                    // reads back as 3.2.
                    currentValue = Mathf.Clamp(HeightPivot.localPosition.y, MinHeight, MaxHeight);
                }

                return currentValue;
            }
            set
            {
                currentValue = Mathf.Clamp(value, MinHeight, MaxHeight);
                if (HeightPivot != null)
                {
                    Vector3 localPosition = HeightPivot.localPosition;
                    localPosition.y = currentValue;
                    HeightPivot.localPosition = localPosition;
                }

                // Only a wall-attached clamp is refreshed, so the attachment follows the new
                // height.
                if (Controller != null && Controller.HasWallAttachment)
                {
                    Controller.RefreshCurrentAttachment();
                }

                // Restarts the countdown on every set, so rapid changes postpone the
                // recalculation.
                timeLeftBeforeNeighboursUpdate = 1f;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (Controller == null)
            {
                Controller = GetComponent<SmartClampController>();
            }

            if (HeightPivot == null && Controller != null)
            {
                // Falls back to the controller's freeHeightPivot when no pivot was assigned.
                HeightPivot = Controller.freeHeightPivot;
            }

            if (HeightPivot == null)
            {
                Debug.LogError("Missing smart clamp free height pivot", this);
                return;
            }

            // Passes the pivot's own Y through the setter, which clamps and writes it back and
            // also starts the countdown.
            ValueFloat = HeightPivot.localPosition.y;
        }

        protected override void Update()
        {
            base.Update();
            if (!timeLeftBeforeNeighboursUpdate.HasValue)
            {
                return;
            }

            // For example, at 60 frames per second the value drops by about 0.0167 a frame, so it
            // goes below zero after roughly 61 frames.
            timeLeftBeforeNeighboursUpdate -= Time.deltaTime;
            if (timeLeftBeforeNeighboursUpdate.Value < 0)
            {
                timeLeftBeforeNeighboursUpdate = null;
                SnappingController.ScheduleNeighboursRecalculation();
            }
        }

        protected override string GetValue()
        {
            if (HeightPivot != null)
            {
                // Reads the pivot so the saved value matches where the clamp actually is.
                currentValue = Mathf.Clamp(HeightPivot.localPosition.y, MinHeight, MaxHeight);
            }

            return Serializator.FloatToString(currentValue);
        }

        protected override void SetValue(string newValue)
        {
            // Goes through the setter, so a restored value is clamped, moves the pivot and starts
            // the countdown like a live change.
            ValueFloat = Serializator.TryStringToFloat(newValue, out float value) ? value : DefaultValue;
        }
    }
}
