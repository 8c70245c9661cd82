/*
 * Wraps a localized text's key as a plain string, so that enum keys and free text keys compare the
 * same way.
 */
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

        /// <summary>
        /// Stores the enum member's name, so a keeper made from LocalizationKey.X equals one made
        /// from the string "X".
        /// </summary>
        public LocalizationKeyKeeper(LocalizationKey localizationKey) : this(localizationKey.ToString())
        {
        }

        public string GetLocalizationKey() => localizationKey;

        /// <summary>
        /// Compares the key strings ordinally. Two default keepers, both holding a null key, are
        /// equal, and a null key hashes to 0.
        /// </summary>
        public static bool operator ==(LocalizationKeyKeeper a, LocalizationKeyKeeper b) => a.localizationKey == b.localizationKey;
        public static bool operator !=(LocalizationKeyKeeper a, LocalizationKeyKeeper b) => !(a == b);
        public override bool Equals(object obj) => obj is LocalizationKeyKeeper other && this == other;
        public override int GetHashCode() => localizationKey?.GetHashCode() ?? 0;
    }
}
