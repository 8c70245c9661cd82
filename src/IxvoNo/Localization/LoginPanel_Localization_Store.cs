// The key/value side of Localization (IxvoNo.Interfaces.Legacy.ILocalization): reads and edits the current translations; Save sends the edits to the language pack that overrides the others.
using System.Collections.Generic;
using IxvoNo.DTS;
using UnityEngine;

namespace IxvoNo.Localization
{
    public partial class Localization
    {
        /// <summary>
        /// The loaded language pack names in order; the last entry is where edits are recorded.
        /// </summary>
        private string[] currentLanguagePackNames;
        // (language pack, key) -> new text; null = the translation was removed
        private readonly Dictionary<(string languagePack, string key), string> unsavedChanges = new Dictionary<(string, string), string>();

        /// <summary>
        /// Null when no pack is loaded. Edits then still change the shown text but are not recorded
        /// for Save.
        /// </summary>
        private string TopLanguagePack =>
            (currentLanguagePackNames != null && currentLanguagePackNames.Length > 0)
                ? currentLanguagePackNames[currentLanguagePackNames.Length - 1]
                : null;

        public string Get(string key)
        {
            return Localize(key);
        }

        /// <summary>
        /// Merges the pairs into the current data without clearing it; a later pair overwrites an
        /// earlier one with the same key. Pairs with an empty key or value are skipped. Loaded
        /// pairs are not recorded as edits, so Save never sends them back.
        /// </summary>
        public void Load(KeyValuePairs pairs)
        {
            if (currentLocalizationData == null)
            {
                currentLocalizationData = new Dictionary<string, string>();
            }
            foreach (var pair in pairs.values)
            {
                if (string.IsNullOrEmpty(pair.key) || string.IsNullOrEmpty(pair.value))
                {
                    continue;
                }
                currentLocalizationData[pair.key] = pair.value;
            }
            UpdateAllTargets();
        }

        /// <summary>
        /// Repeated Sets of the same key keep only the last value for Save.
        /// </summary>
        public void Set(string key, string value)
        {
            if (currentLocalizationData == null)
            {
                currentLocalizationData = new Dictionary<string, string>();
            }
            currentLocalizationData[key] = value;
            RememberChange(key, value);
            UpdateAllTargets();
        }

        /// <summary>
        /// Records a delete even when the key was not present locally, so Save still sends it.
        /// </summary>
        public void Remove(string key)
        {
            if (currentLocalizationData != null)
            {
                currentLocalizationData.Remove(key);
            }
            RememberChange(key, null);
            UpdateAllTargets();
        }

        public void RemoveAll()
        {
            if (currentLocalizationData != null)
            {
                foreach (var key in new List<string>(currentLocalizationData.Keys))
                {
                    RememberChange(key, null);
                }
                currentLocalizationData.Clear();
            }
            UpdateAllTargets();
        }

        public void Save()
        {
            // Iterates over a copy, because the Done callbacks remove entries from unsavedChanges
            // and may run before the loop ends.
            foreach (var change in new List<KeyValuePair<(string languagePack, string key), string>>(unsavedChanges))
            {
                var languagePack = change.Key.languagePack;
                var key = change.Key.key;
                var value = change.Value;
                var promise = (value == null)
                    ? Root.Root.Data.Localization.DeleteTranslation(languagePack, key)
                    : Root.Root.Data.Localization.SetTranslation(languagePack, key, value);
                // A failed request leaves its entry in place, so a later Save sends it again.
                promise
                    .Done(() =>
                    {
                        // forget the change unless it was edited again meanwhile
                        if (unsavedChanges.TryGetValue(change.Key, out var current) && current == value)
                        {
                            unsavedChanges.Remove(change.Key);
                        }
                    })
                    .Fail(ex => Debug.LogErrorFormat("saving translation '{0}' to language pack '{1}' failed: {2}", key, languagePack, ex.Message));
            }
        }

        private void RememberChange(string key, string value)
        {
            var languagePack = TopLanguagePack;
            if (languagePack == null)
            {
                Debug.LogWarningFormat("translation '{0}' changed while no language pack is loaded; it will not be saved", key);
                return;
            }
            // The key includes the pack, so edits made under different top packs are kept apart.
            unsavedChanges[(languagePack, key)] = value;
        }
    }
}
