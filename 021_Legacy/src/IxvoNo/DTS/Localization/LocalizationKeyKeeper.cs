using System;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.DTS.Localization
{
    /// <summary>Holds the key of a localized text (a LocalizationKey name or a free text key).</summary>
    [Serializable]
    public struct LocalizationKeyKeeper
    {
        [SerializeField] private string localizationKey;

        public LocalizationKeyKeeper(string localizationKey)
        {
            this.localizationKey = localizationKey;
        }

        public LocalizationKeyKeeper(LocalizationKey localizationKey) : this(localizationKey.ToString())
        {
        }

        public string GetLocalizationKey() => localizationKey;
    }
}
