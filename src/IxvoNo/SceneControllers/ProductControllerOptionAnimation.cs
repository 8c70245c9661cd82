/*
 * Drives a product option by posing an object at a point along a legacy animation clip, where a
 * normalized value is turned into a clip time and sampled. Awake picks the Animation and prepares
 * its clip before any value is set. Each value change starts a one-second countdown in Update,
 * after which snapping neighbours are recalculated. Values are saved and loaded as strings through
 * the serializer.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using BelnoMex.Core;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionAnimation : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public Animation customAnimation;
        Animation legacyAnimation;

        AnimationClip clip;
        float normalizedTime;
        float? timeLeftBeforeClampsUpdate;
        public float DefaultValue = 0.5f;

        protected override void Awake()
        {
            base.Awake();

            // Uses the assigned customAnimation if present, otherwise the Animation on this
            // object.
            legacyAnimation = customAnimation == null ? GetComponent<Animation>() : customAnimation;
            if (legacyAnimation == null)
            {
                Debug.LogError("Missing Animator or Animation component");
                return;
            }

            legacyAnimation.playAutomatically = false;
            clip = legacyAnimation.clip;
            clip.legacy = true;
            clip.wrapMode = WrapMode.Once;

            ValueNormalized = 0f;
        }

        public float ValueNormalized
        {
            get => normalizedTime;
            set
            {
                normalizedTime = value;
                // Example: value 0.5 on a 4-second clip samples the pose at 2 seconds.
                clip.SampleAnimation(legacyAnimation.gameObject, normalizedTime * clip.length);
                // Restarting the countdown on every set delays recalculation until one second
                // after the last change.
                timeLeftBeforeClampsUpdate = 1f;
            }
        }

        protected override void Update()
        {
            base.Update();

            if (timeLeftBeforeClampsUpdate != null)
            {
                timeLeftBeforeClampsUpdate -= Time.deltaTime;
                if (timeLeftBeforeClampsUpdate < 0f)
                {
                    timeLeftBeforeClampsUpdate = null;
                    SnappingController.ScheduleNeighboursRecalculation();
                }
            }
        }

        protected override string GetValue() => Serializator.FloatToString(ValueNormalized);

        protected override void SetValue(string newValue)
        {
            // Unparseable text falls back to DefaultValue.
            ValueNormalized = Serializator.TryStringToFloat(newValue, out float value) ? value : DefaultValue;
        }
    }

}
