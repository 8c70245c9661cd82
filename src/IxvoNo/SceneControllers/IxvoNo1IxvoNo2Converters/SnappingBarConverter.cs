/*
 * Adds a ProductControllerOptionSnappingBar beside every SnappingBar in a prefab hierarchy,
 * inactive ones included, and copies its id, localization key, default value and checkpoints.
 */
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using IxvoNo.DTS.Localization;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class SnappingBarConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            var allSnappingBars = prefab.GetComponentsInChildren<SnappingBar>(true);
            foreach (var snappingBar in allSnappingBars)
            {
                var productControllerOptionSnappingBar = snappingBar.gameObject.AddComponent<ProductControllerOptionSnappingBar>();
                productControllerOptionSnappingBar.ID = snappingBar.optionId.ToString();
                productControllerOptionSnappingBar.NameKey = new(snappingBar.localizationKey);
                productControllerOptionSnappingBar.DefaultValue = snappingBar.defaultValue;
                // The bar's checkpoints are assigned as the option's snapping line without
                // conversion.
                productControllerOptionSnappingBar.SnappingLine = snappingBar.barCheckpoints;
            }
        }
    }
}
