/*
 * Lets the user pick one material from a list for a single slot of a renderer, saving the choice
 * as a localisation key. SetValue turns the saved string into a key and routes it through
 * ValueTextKey. That looks the key up in Materials, falls back to DefaultMaterialKey and then to
 * the first entry, and hands the result to Apply. Apply writes the material into the slot and
 * notifies every ProductControllerOptionBannerMulti on the same object. GetListOfItems serves the
 * same entries, with thumbnails, to an option selector.
 */
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using UnityEngine;


namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionMaterialSwitcher : ProductControllerOptionBase
    {
        [System.Serializable]
        public class Option
        {
            public LocalizationKeyKeeper NameKey;

            public Sprite MaterialPreviewImage;

            public Material TargetMaterial;
        }

        public LocalizationKeyKeeper NameKey;

        public Renderer TargetRenderer;


        public int MaterialIndex;
        public Option[] Materials;

        public LocalizationKeyKeeper DefaultMaterialKey;

        /// <summary>
        /// Entry ids are the localisation key strings. GetThumbnail matches on them and returns
        /// null for an unknown id or an entry without a preview image.
        /// </summary>
        private class ListOfItems : ListOfItemsOnDemand<OptionSelectorEntry>
        {
            private Option[] options;

            public ListOfItems(Option[] options) {
                this.options = options;
            }

            public IEnumerable<OptionSelectorEntry> GetItems() {
                foreach (var v in options)
                    yield return new OptionSelectorEntry
                    {
                        nameKey = v.NameKey, optionId = v.NameKey.GetLocalizationKey(),
                    };
            }

            public Sprite GetThumbnail(OptionSelectorEntry item) {
                foreach (var v in options)
                {
                    if (v.NameKey.GetLocalizationKey() == item.optionId && v.MaterialPreviewImage != null)
                        return v.MaterialPreviewImage;
                }

                return null;
            }
        }

        private ListOfItemsOnDemand<OptionSelectorEntry> listOfItems;

        public ListOfItemsOnDemand<OptionSelectorEntry> GetListOfItems() {
            // Built once, on first request, over the array held at that time. Assigning a new
            // Materials array later is not reflected.
            if (listOfItems == null)
                listOfItems = new ListOfItems(Materials);
            return listOfItems;
        }

        private LocalizationKeyKeeper currentOption;

        public LocalizationKeyKeeper ValueTextKey
        {
            get => currentOption;
            set
            {
                var option = GetOptionByNameKey(value);
                if (option == null) {
                    option = GetOptionByNameKey(DefaultMaterialKey);
                }

                if (option == null && Materials.Length > 0) {
                    option = Materials[0];
                }

                // With no match and an empty list, the requested key is still stored and the slot
                // is set to a null material.
                if (option != null)
                    Apply(option.NameKey, option.TargetMaterial);
                else
                    Apply(value, null);
            }
        }

        public void Apply(LocalizationKeyKeeper value, Material newMaterial) {
            currentOption = value;


            // Renderer.materials returns a copy, so the slot is changed on the copy and the whole
            // array assigned back. A MaterialIndex outside the array throws.
            var materials = TargetRenderer.materials;
            materials[MaterialIndex] = newMaterial;
            TargetRenderer.materials = materials;

            foreach (var banner in GetComponents<ProductControllerOptionBannerMulti>())
                banner.MaterialChanged(TargetRenderer, MaterialIndex);
        }

        private Option GetOptionByNameKey(LocalizationKeyKeeper nameKey) {
            for (int i = 0; i < Materials.Length; i++)
                if (Materials[i].NameKey == nameKey)
                    return Materials[i];
            return null;
        }

        protected override string GetValue() {
            return Serializator.LocalizationKeyToString(ValueTextKey);
        }

        protected override void SetValue(string newValue) {
            ValueTextKey = Serializator.StringToLocalizationKey(newValue);
        }
    }
}
