/*
 * Option that holds a default flag and an array of bar checkpoint transforms.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class SnappingBar : ProductOptionBaseWithLocalizationKey
    {
        public bool defaultValue;

        public Transform[] barCheckpoints;
    }
}
