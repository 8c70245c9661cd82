/*
 * Lets derived UI classes set text on legacy uGUI Text and TextMeshPro controls, either from a
 * localization key (enum or LocalizationKeyKeeper) or from literal text with optional format
 * arguments. Each helper fetches the localization service from Core_old on every call and forwards
 * its arguments unchanged, so the class keeps no state of its own.
 */
using IxvoNo.Localization;
using UnityEngine;
using TMPro;

namespace IxvoNo.UI.Common
{
    /// <summary>
    /// Controls and forms that derive from this class call these protected helpers instead of
    /// reaching the localization service themselves.
    /// </summary>
    public abstract class Base : BelnoMex.UI.Base
    {
        protected void Localize(UnityEngine.UI.Text textControl, DTS.Enums.LocalizationKey textKey, params object[] args)
        {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void Localize(UnityEngine.UI.Text textControl, IxvoNo.DTS.Localization.LocalizationKeyKeeper textKey, params object[] args)
        {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void SetCustomText(UnityEngine.UI.Text textControl, string text, params object[] args)
        {
            Core_old.GetLocalization().SetCustomText(textControl, text, args);
        }

        /// <summary>
        /// Calls the service's two-argument overload, so no format arguments are passed on at all.
        /// </summary>
        protected void SetCustomText(UnityEngine.UI.Text textControl, string text)
        {
            Core_old.GetLocalization().SetCustomText(textControl, text);
        }

        protected void Localize(TMP_Text textControl, DTS.Enums.LocalizationKey textKey, params object[] args)
        {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void Localize(TMP_Text textControl, IxvoNo.DTS.Localization.LocalizationKeyKeeper textKey, params object[] args)
        {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void SetCustomText(TMP_Text textControl, string text, params object[] args)
        {
            Core_old.GetLocalization().SetCustomText(textControl, text, args);
        }

        protected void SetCustomText(TMP_Text textControl, string text)
        {
            Core_old.GetLocalization().SetCustomText(textControl, text);
        }
    }
}
