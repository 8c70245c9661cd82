/*
 * Option holding a UnityEngine.Animation, which is fully qualified because this class is also
 * named Animation.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class Animation : ProductOptionBaseWithLocalizationKey
    {
        public UnityEngine.Animation animation;

        public float defaultValue;
    }
}
