/*
 * Asset that lists the floor choices, each pairing an id, a localized name key and a material,
 * plus a shared shadow material. It turns the list into option entries for a selector and hands
 * either the chosen material or the whole set to a material switcher, matching choices by id.
 */
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using BelnoMex.UI.Data;
using UnityEngine;

namespace BelnoMex.Scene.Floor
{
    public class FloorMaterials : ScriptableObject
    {
        [SerializeField]
        FloorMaterial[] floorMaterials;
        [SerializeField]
        Material shadowMaterial;

        public Material GetShadowMaterial() => shadowMaterial;

        public IEnumerable<OptionSelectorEntry> GetFloorMaterials()
        {
            foreach (FloorMaterial floorMaterial in floorMaterials)
            {
                // Entries are produced lazily, in asset order, one for each floor material.
                yield return new OptionSelectorEntry { optionId = floorMaterial.floorId, nameKey = floorMaterial.nameKey };
            }
        }

        public void ApplyTo(OptionSelectorEntry newValue, ProductControllerOptionMaterialSwitcher selector)
        {
            foreach (FloorMaterial material in floorMaterials)
            {
                // The first entry with a matching id wins.
                if (material.floorId == newValue.optionId)
                {
                    selector.Apply(newValue.nameKey, material.material);
                    return;
                }
            }

            // When no id matches, only the displayed name changes and the switcher keeps its
            // current material.
            selector.ValueTextKey = newValue.nameKey;
        }

        public void ApplyAllMaterialsTo(ProductControllerOptionMaterialSwitcher materialSelector)
        {
            List<ProductControllerOptionMaterialSwitcher.Option> materialOptions = new List<ProductControllerOptionMaterialSwitcher.Option>();
            foreach (FloorMaterial material in floorMaterials)
            {
                materialOptions.Add(
                    new ProductControllerOptionMaterialSwitcher.Option
                    {
                        NameKey = material.nameKey,
                        TargetMaterial = material.material
                    });
            }

            materialSelector.Materials = materialOptions.ToArray();
            // The default comes from the client config's floor material id, wrapped as a key, not
            // from any entry's name key.
            materialSelector.DefaultMaterialKey = new LocalizationKeyKeeper(Root.ClientConfig.documentConfig.defaultFloorMaterialId);
        }

        [System.Serializable]
        struct FloorMaterial
        {
            public string floorId;
            public LocalizationKeyKeeper nameKey;
            public Material material;
        }
    }
}
