/*
 * Adds a ProductControllerOptionGeometrySwitcher beside each GeometrySwitcher option in the
 * prefab. It copies the id, localization key and default value, and sets the switchable part as
 * the object the option activates.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using GeometrySwitcher = ProductCreator.Runtime.Shared.Options.GeometrySwitcher;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class GeometrySwitcherConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var geometrySwitchers = prefab.GetComponentsInChildren<GeometrySwitcher>( true );
            foreach( var geometrySwitcher in geometrySwitchers )
            {
                var productComponent = geometrySwitcher.gameObject.AddComponent<ProductControllerOptionGeometrySwitcher>();
                productComponent.ID = geometrySwitcher.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( geometrySwitcher.localizationKey );
                productComponent.DefaultValue = geometrySwitcher.defaultValue;

                // Only one GameObject is linked. The switchable part is passed on without a null
                // check.
                productComponent.GameObjectToActivate = geometrySwitcher.switchablePart;
            }
        }
    }
}
