/*
 * Keeps a TMP text component showing localized text and pushes every later value change from the
 * scenario's localization into the component. Awake subscribes to the serialized key if one is
 * set, and Init replaces that with another key or with fixed text. The old subscription is dropped
 * before each re-init and on destroy.
 */
using IxvoNo.DTS.Enums;
using TMPro;
using UnityEngine;

namespace IxvoNo.FenleLin.UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class TextLocalizator : ElementBase
    {
        /// <summary>
        /// Held as the enum name string and passed to the string overload of GetLocalization in
        /// Awake.
        /// </summary>
        [IxvoNo.Common.Serialization.EnumAsString(typeof(LocalizationKey))]
        [SerializeField] string localizationKey;

        UnityTools.Runtime.StatefulEvent.IStatefulEvent<string> localizedText;

        protected override void Awake()
        {
            base.Awake();

            if (string.IsNullOrEmpty(localizationKey) == false)
                Subscribe(localizationKey);
        }

        public void Init(LocalizationKey key, params object[] args)
        {
            // Detaches the old handler first so the previous key can no longer overwrite the new
            // text.
            Unsubscribe();
            Subscribe(key, args);
        }

        public void Init(string customText)
        {
            Unsubscribe();
            ApplyText(customText);
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (localizedText != null)
                localizedText.OnValueChanged -= ApplyText;

            localizationKey = null;
        }

        private void Subscribe(LocalizationKey key, params object[] args)
        {
            localizedText = Scenario.GetLocalization(key, args);
            localizedText.OnValueChanged += ApplyText;
            // Applies the current value at once instead of waiting for a change event.
            ApplyText(localizedText.Value);
        }

        private void Subscribe(string key, params object[] args)
        {
            localizedText = Scenario.GetLocalization(key, args);
            localizedText.OnValueChanged += ApplyText;
            ApplyText(localizedText.Value);
        }

        private void ApplyText(string text)
        {
            // Looks the component up on every call; RequireComponent ensures it exists.
            GetComponent<TMP_Text>().SetText(text);
        }
    }
}
