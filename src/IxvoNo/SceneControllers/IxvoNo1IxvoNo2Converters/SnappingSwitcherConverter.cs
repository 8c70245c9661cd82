/*
 * Adds a ProductControllerOptionSnappingSwitcher beside every SnappingSwitcher in a prefab
 * hierarchy and copies its id, localization key and default value. The source snapping point array
 * is rewrapped as a list, and Convert maps each entry into the target's point info type.
 */
using IxvoNo.SceneControllers;
using ProductCreator.Runtime.Shared.Options;
using System;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.DTS.Localization;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class SnappingSwitcherConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            var allSnappingSwitchers = prefab.GetComponentsInChildren<SnappingSwitcher>(true);
            foreach (var snappingSwitcher in allSnappingSwitchers)
            {
                var productControllerOptionSnappingSwitcher = snappingSwitcher.gameObject.AddComponent<ProductControllerOptionSnappingSwitcher>();
                productControllerOptionSnappingSwitcher.ID = snappingSwitcher.optionId.ToString();
                productControllerOptionSnappingSwitcher.NameKey = new(snappingSwitcher.localizationKey);
                productControllerOptionSnappingSwitcher.DefaultValue = snappingSwitcher.defaultValue;

                // A new List is built from the array so that List.ConvertAll can produce the list
                // type the target field takes. Order and count are kept, and a null array would
                // throw in the List constructor.
                productControllerOptionSnappingSwitcher.snappingPointsExtended = 
                    new List<SnappingSwitcher.SnappingPoint>(snappingSwitcher.snappingPoints).ConvertAll(Convert);
            }
        }

        /// <summary>
        /// The free and snapped flags move to fields named activateOnlyWhenFree and
        /// activateOnlyWhenSnapped, with their values copied unchanged.
        /// </summary>
        private static ProductControllerOptionSnappingSwitcher.SnappingPointInfo Convert(SnappingSwitcher.SnappingPoint snappingPoint) =>
            new()
            {
                snapPointMarker = snappingPoint.snapPoint,
                activateOnlyWhenFree = snappingPoint.activateWhenFree,
                activateOnlyWhenSnapped = snappingPoint.activateWhenSnapped
            };
    }
}
