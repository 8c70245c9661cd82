/*
 * Option that holds one switchable GameObject and a default boolean for it.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class GeometrySwitcher : ProductOptionBaseWithLocalizationKey
    {
        public bool defaultValue;
        public GameObject switchablePart;
    }
}
