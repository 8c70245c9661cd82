/*
 * Clamp option with a list of head choices and a default choice, plus zone bounds that split the
 * 0–1 range into thirds (1/3 and 2/3).
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class GrandFabricLegClamp : ProductOptionBaseWithLocalizationKey
    {
        [Tooltip("When the clip-on option is enabled, choose the head automatically from the clip position along the wall.")]
        public bool autoFromClipPosition = true;

        [Range(0f,1f)]
        public float leftZoneMax = 1f/3f;

        [Range(0f,1f)]
        public float rightZoneMin = 1f - 1f/3f;

        public Options.Option[] options;
        public string defaultOptionLocalizationKey;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the inspector. It assigns a
        /// fresh id only when none parses, and sets the key to "Clamp" only when it is empty.
        /// </summary>
        private void Reset()
        {
            if (optionId == null || !optionId.TryGetGuid(out _))
                optionId = SerializableGuid.GenerateNew();

            if (string.IsNullOrEmpty(localizationKey))
                localizationKey = "Clamp";
        }
    }
}
