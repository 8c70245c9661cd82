/*
 * Fills the option selector with the project's languages from the server, keyed by each Language's
 * string form, with the current language preselected. A dictionary maps a picked key back to its
 * Language for onLanguageChanged. The returned promise resolves only after the server reply
 * arrives and the base selector is set up.
 */
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Localization;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;

using Language = IxvoNo.DTS.Localization.Language;
using LocalizationKeyKeeper = IxvoNo.DTS.Localization.LocalizationKeyKeeper;

namespace IxvoNo.uGUIForms
{
    public class LanguageSelector : OptionSelector
    {
        public IPromise Initialize(System.Action<Language> onLanguageChanged, System.Action<ButtonProcessResultCallbacks> onCancel)
        {
            var deferred = new Deferred();

            ProjectLocalization.GetFromServer().Done(projLocalization => {
                var languages = new LocalizationKeyKeeper[projLocalization.Localizations.Length];
                var languagesMapping = new Dictionary<string, Language>();

                for (int i = 0; i < projLocalization.Localizations.Length; i++)
                {
                    var currentLanguage = projLocalization.Localizations[i].Language;
                    var currentLanguageString = currentLanguage.ToString();

                    languages[i] = new LocalizationKeyKeeper(currentLanguageString);
                    // Dictionary.Add throws if two localizations give the same language string.
                    languagesMapping.Add(currentLanguageString, currentLanguage);
                }
            
                var selectedLanguage = Core_old.GetLocalization().GetCurrentLanguage();
                var selectedOptionKey = new LocalizationKeyKeeper(selectedLanguage.ToString());
            
                Initialize(languages, null, selectedOptionKey, pickedLanguage => {
                    // Picks whose key is not in the mapping are ignored.
                    if (languagesMapping.ContainsKey(pickedLanguage.GetLocalizationKey()))
                    {
                        onLanguageChanged(languagesMapping[pickedLanguage.GetLocalizationKey()]);
                    }
                }, onCancel);
                deferred.Resolve();
            });

            return deferred;
        }
    }
}
