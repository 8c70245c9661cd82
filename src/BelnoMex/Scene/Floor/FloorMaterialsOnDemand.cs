/*
 * Supplies floor options and their thumbnails on request. It loads both asset lists from local
 * resources on first use and caches them, and Unity's overloaded null check also reloads an asset
 * that was destroyed.
 */
using System.Collections.Generic;
using IxvoNo.Root;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using UnityEngine;

namespace BelnoMex.Scene.Floor
{
    public class FloorMaterialsOnDemand : MonoBehaviour, ListOfItemsOnDemand<OptionSelectorEntry>
    {
        FloorMaterials floorMaterials;
        FloorPreviews floorPreviews;

        public IEnumerable<OptionSelectorEntry> GetItems()
        {
            if (floorMaterials == null)
            {
                floorMaterials = Root.LocalResources.GetScriptableObject<FloorMaterials>();
            }

            return floorMaterials.GetFloorMaterials();
        }

        public Sprite GetThumbnail(OptionSelectorEntry item)
        {
            if (floorPreviews == null)
            {
                floorPreviews = Root.LocalResources.GetScriptableObject<FloorPreviews>();
            }

            // Returns null when no preview has this option id.
            return floorPreviews.Get(item.optionId);
        }
    }
}
