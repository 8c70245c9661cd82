/*
 * Exposes one choice among the serialized Options, each identified by its localization key, as a
 * string value for the base option class. SetValue parses the string into a key and assigns it to
 * ValueTextKey. That setter falls back to DefaultOptionKey when no option's NameKey matches, then
 * calls ApplyOption, which activates the ActivatingObject of the matching option. GetListOfItems
 * lazily wraps the same Options array in a ListOfItems that yields one selector entry per option
 * and looks up preview sprites by key.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionOptions : ProductControllerOptionBase
    {
        #region Legacy
        public LocalizationKeyKeeper NameKey;
        public Option[] Options;
        public LocalizationKeyKeeper DefaultOptionKey;

        [Serializable]
        public class Option
        {
            public LocalizationKeyKeeper NameKey;
            public Sprite MaterialPreviewImage;
            public GameObject ActivatingObject;
        }
        #endregion

        protected LocalizationKeyKeeper currentOption;
        ListOfItemsOnDemand<OptionSelectorEntry> listOfItems;
        /// <summary>
        /// The list is built on the first call and cached, and it keeps the array reference it was
        /// given, so assigning a new Options array afterwards is not reflected in it.
        /// </summary>
        public ListOfItemsOnDemand<OptionSelectorEntry> GetListOfItems()
        {
            if (listOfItems == null)
            {
                listOfItems = new ListOfItems(Options);
            }
            return listOfItems;
        }
        public LocalizationKeyKeeper ValueTextKey
        {
            get => currentOption;
            set
            {
                // Starting from the default means a key that matches no option's NameKey, compared
                // with ==, leaves DefaultOptionKey selected.
                currentOption = DefaultOptionKey;
                for (int i = 0; i < Options.Length; i++)
                {
                    if (value == Options[i].NameKey)
                    {
                        currentOption = value;
                        break;
                    }
                }
                ApplyOption();
            }
        }

        public class ListOfItems : ListOfItemsOnDemand<OptionSelectorEntry>
        {
            private Option[] options;

            public ListOfItems(Option[] options)
            {
                this.options = options;
            }
            public IEnumerable<OptionSelectorEntry> GetItems()
            {
                foreach (var option in options)
                {
                    yield return new OptionSelectorEntry
                    {
                        nameKey = option.NameKey,
                        optionId = option.NameKey.GetLocalizationKey(),
                    };
                }
            }
            /// <summary>
            /// Matches on the string localization key, not the entry object, and returns the first
            /// option with that key that has a preview image; returns null when none has one.
            /// </summary>
            public Sprite GetThumbnail(OptionSelectorEntry item)
            {
                foreach (var option in options)
                {
                    if (option.NameKey.GetLocalizationKey() == item.optionId && option.MaterialPreviewImage != null)
                    {
                        return option.MaterialPreviewImage;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Every option that has an ActivatingObject is explicitly set active or inactive, so the
        /// previously selected object is turned off without tracking it separately.
        /// </summary>
        protected virtual void ApplyOption()
        {
            for (int i = 0; i < Options.Length; i++)
            {
                if (Options[i].ActivatingObject)
                {
                    Options[i].ActivatingObject.SetActive(currentOption == Options[i].NameKey);
                }
            }
        }
        protected override string GetValue()
        {
            return Serializator.LocalizationKeyToString(ValueTextKey);
        }

        protected override void SetValue(string newValue)
        {
            // Assigning through the property runs the key check and ApplyOption, so restoring a
            // saved string updates the scene immediately.
            ValueTextKey = Serializator.StringToLocalizationKey(newValue);
        }
    }
}
