/*
 * Loads translations for the active language and keeps registered Text and TMP_Text controls
 * showing them. A language request fetches the project's localization list and picks a
 * localization. It merges that localization's language packs in order, applies configuration
 * overrides, and re-renders every registered control when it finishes. Requests start in Start,
 * whenever the connection becomes Online or NoAuth, and when a user profile appears. Each request
 * is checked against latestLanguageRequest, so a slower, older reply cannot overwrite a newer
 * choice. Lookups of unknown keys store a #key# placeholder and substitute the user's name and
 * e-mail.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.RootInterfaces;
using IxvoNo.Interfaces;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Root;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Localization
{
    public partial class Localization : MonoBehaviour, IxvoNo.RootInterfaces.ILocalization, IxvoNo.Interfaces.Legacy.ILocalization
    {
        private IServerConnector serverConnector;
        private IProfile profile;
        private string userDisplayName;
        private string userEMail;
        /// <summary>
        /// Set by each TrySetLanguage call; the completion handlers compare against it so only the
        /// newest request changes state.
        /// </summary>
        private Deferred latestLanguageRequest;

        private void Awake()
        {
            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            // The handler is also called directly with the current state, so a connection that is
            // already Online or NoAuth starts a load here.
            ConnectionState_OnValueChanged(serverConnector.State.Value);

            profile = Root.Root.Profile;
            profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
        }

        private void Start()
        {
            // currentLanguage is Undefined unless already set, in which case selection falls
            // through to the system-language or first-with-packs localization.
            TrySetLanguage(currentLanguage, false);
        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            if ((state == ConnectionState.Online) || (state == ConnectionState.NoAuth))
            {
                TrySetLanguage(currentLanguage, false);
            }
        }

        private void OnDestroy()
        {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
            profile.UserExists.OnValueChanged -= UserExists_OnValueChanged;
        }

        private void UserExists_OnValueChanged(bool exists)
        {
            if (exists)
            {
                // Stores name and e-mail for the $username and $address substitutions; when the
                // flag turns false the previous values are kept.
                var userInfo = Root.Root.Profile.CurrentUserInfo.Value;
                TrySetLanguage(userInfo.language, false);
                userDisplayName = userInfo.displayName;
                userEMail = userInfo.eMail;
            }
        }

        /// <summary>
        /// Each call fetches the project list again. GetFromServer retries every five seconds and
        /// never rejects, so the returned promise can stay pending for as long as the server has no
        /// settings.
        /// </summary>
        public IPromise TrySetLanguage(Language newLanguage, bool userCommand)
        {
            Deferred deferred = new Deferred();
            latestLanguageRequest = deferred;
            ProjectLocalization.GetFromServer()
                .Done((x) => OnLocalizationDataReceived(x, newLanguage, deferred))
                .Fail(() => OnLocalizationDataReceiveFailed(deferred));

            // Registered controls are re-rendered whether the request succeeds or fails.
            deferred.Always(() => UpdateAllTargets());
            
            if (userCommand)
            {
                // Saves currentLanguage, the language actually applied, which can differ from
                // newLanguage when a fallback localization was chosen.
                deferred.Done(() =>
                {
                    UserInfo userInfo;
                    TeamInfo teamInfo;
                    var profile = Root.Root.Profile;

                    if (profile.TryGetCurrents(out userInfo, out teamInfo))
                    {
                        Root.Root.Data.Users.SetLanguage((Guid)userInfo.id, currentLanguage);
                    }
                });
            }

            // Resets to Undefined with null data only while this is still the latest request, so a
            // stale failure does not wipe a newer language.
            deferred.Fail(() =>
            {
                if (deferred != latestLanguageRequest)
                {
                    return;
                }
                currentLanguage = Language.Undefined;
                currentLocalizationData = null;
            });

            return deferred;
        }

        public Language GetCurrentLanguage()
        {
            return currentLanguage;
        }

        /// <summary>
        /// Priority is the exact requested language, then the entry matching the device language,
        /// then the first entry listing any packs. The first two keep the last matching entry,
        /// because the loop reassigns them; the third keeps the first match.
        /// </summary>
        private void OnLocalizationDataReceived(ProjectLocalization projLocalization, Language newLanguage, Deferred deferred)
        {
            ProjectLocalization.Localization localization = null;
            ProjectLocalization.Localization localizationSystem = null;
            ProjectLocalization.Localization localizationAny = null;

            for (int i = 0; i < projLocalization.Localizations.Length; i++)
            {
                if ((newLanguage != Language.Undefined) && (projLocalization.Localizations[i].Language == newLanguage))
                {
                    localization = projLocalization.Localizations[i];
                }

                // The enum's numeric value is compared with Unity's SystemLanguage value cast to
                // byte, so this only matches where both use the same numbering.
                if ((int)projLocalization.Localizations[i].Language == (byte)Application.systemLanguage)
                {
                    localizationSystem = projLocalization.Localizations[i];
                }

                if ((projLocalization.Localizations[i].LanguagePackNames != null)
                    && (projLocalization.Localizations[i].LanguagePackNames.Length > 0)
                    && (localizationAny == null))
                {
                    localizationAny = projLocalization.Localizations[i];
                }
            }

            var localizationToApply = localization ?? localizationSystem ?? localizationAny;


            if (localizationToApply == null)
            {
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._ERROR_20, "Localization is failed to load, don't you forget to assign it?");
                deferred.Reject();
            }
            else
            {
                GetConsolidatedDictionary(localizationToApply)
                    .Done((localizationData) =>
                    {
                        // The request resolves even when superseded so the caller's chain
                        // completes, but only the latest request writes language, data and pack
                        // names.
                        if (deferred == latestLanguageRequest)
                        {
                            this.currentLanguage = localizationToApply.Language;
                            this.currentLocalizationData = localizationData;
                            this.currentLanguagePackNames = localizationToApply.LanguagePackNames;
                        }
                        deferred.Resolve();
                    })
                    .Fail(() =>
                    {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._ERROR_20, "Localization consolidation failed");
                        deferred.Reject();
                    });
            }
        }

        private void OnLocalizationDataReceiveFailed(Deferred deferred)
        {
            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._ERROR_20, "Loading localization failed");
            deferred.Reject();
        }

        /// <summary>
        /// Loads packs one at a time in array order through the self-calling next action, so later
        /// packs override earlier keys; for example, "Hi" from the first pack is replaced by
        /// "Hello" for the same key in the second. Entries with an empty key or value are skipped,
        /// and a failure on any pack rejects the whole result.
        /// </summary>
        private IPromise<Dictionary<string, string>> GetConsolidatedDictionary(ProjectLocalization.Localization source)
        {
            var result = new Deferred<Dictionary<string, string>>();
            var languagePacks = source.LanguagePackNames;
            var allTranslations = new Dictionary<string, string>();
            var currentLanguagePackIndex = 0;
            System.Action next = null;
            next = new System.Action(() =>
            {
                if (languagePacks.Length <= currentLanguagePackIndex)
                {
                    // After the last pack, configuration entries for this language or Language.Any
                    // override pack values.
                    var customLocalizations = Core_old.GetConfiguration().GetCustomLocalizations();
                    if (customLocalizations != null)
                    {
                        for (int i = 0; i < customLocalizations.Length; i++)
                        {
                            var ci = customLocalizations[i];
                            if (ci.Language == source.Language || ci.Language == Language.Any)
                            {
                                allTranslations[ci.Key] = ci.Text;
                            }
                        }
                    }

                    // Iterates a copy of the keys because assigning through the indexer while
                    // enumerating Keys can invalidate the enumerator.
                    foreach (var key in new List<string>(allTranslations.Keys))
                    {
                        // Values equal to the empty-text marker, ignoring case, become empty
                        // strings, since empty values coming from packs are skipped above.
                        if (string.Equals(Data.Defaults.EmptyTextMarker, allTranslations[key], StringComparison.CurrentCultureIgnoreCase))
                        {
                            allTranslations[key] = "";
                        }
                    }

                    result.Resolve(allTranslations);
                    return;
                }

                // Kept separately so the failure message can name the pack.
                var languagePack = languagePacks[currentLanguagePackIndex];
                Root.Root.Data.Localization.GetById(languagePacks[currentLanguagePackIndex])
                    .Done((translations) =>
                    {
                        foreach (var pair in translations.values)
                        {
                            if (string.IsNullOrEmpty(pair.key) || string.IsNullOrEmpty(pair.value))
                            {
                                continue;
                            }

                            if (allTranslations.ContainsKey(pair.key))
                            {
                                allTranslations[pair.key] = pair.value;
                            }
                            else
                            {
                                allTranslations.Add(pair.key, pair.value);
                            }
                        }
                        currentLanguagePackIndex++;
                        next.Invoke();
                    })
                    .Fail(()=>
                    {
                        Debug.LogError("language pack '"+ languagePack + "' not found on server");
                        result.Reject();
                    });
            });
            next.Invoke();

            return result;
        }

        /// <summary>
        /// A missing key, or null data after a failed load, creates the dictionary if needed and
        /// stores "#key#", so the error is logged once per key until a new load replaces the data.
        /// The text then goes through string.Format with args, and $username and $address are
        /// replaced with the stored user details.
        /// </summary>
        private string Localize(string textKey, params object[] args)
        {
            if ((currentLocalizationData == null) || !currentLocalizationData.ContainsKey(textKey))
            {
                Debug.LogErrorFormat("localization for key {0} not found", textKey);
                if (currentLocalizationData == null)
                {
                    currentLocalizationData = new Dictionary<string, string>();
                }
                currentLocalizationData.Add(textKey, "#" + textKey + "#");
            }
            return string.Format(currentLocalizationData[textKey], args)
                .Replace("$username", userDisplayName)
                .Replace("$address", userEMail);
        }

        #region RootInterfaces.ILocalization

        string RootInterfaces.ILocalization.Localize(LocalizationKey textKey, params object[] args)
        {
            return Localize(textKey.ToString(), args);
        }

        public IStatefulEvent<string> GetLocalization(LocalizationKey textKey, params object[] args)
        {
            return StatefulEventInt.Create(Localize(textKey.ToString(), args));
        }

        public IStatefulEvent<string> GetLocalization(string textKey, params object[] args)
        {
            return StatefulEventInt.Create(Localize(textKey, args));
        }

        public string Localize(LocalizationKey key)
        {
            // Passes an empty array, but the stored text still goes through string.Format, so any
            // braces in it must be valid format syntax.
            return (this as RootInterfaces.ILocalization).Localize(key, new object[0]);
        }

        string RootInterfaces.ILocalization.Localize(LocalizationKeyKeeper textKey, params object[] args)
        {
            return Localize(textKey.GetLocalizationKey(), args);
        }

        void RootInterfaces.ILocalization.Localize(Text textControl, LocalizationKey textKey, object[] args)
        {
            Localize(textControl, textKey.ToString(), args);
        }

        void RootInterfaces.ILocalization.Localize(Text textControl, LocalizationKeyKeeper textKey, object[] args)
        {
            Localize(textControl, textKey.GetLocalizationKey(), args);
        }

        void RootInterfaces.ILocalization.SetCustomText(Text textControl, string text, object[] args)
        {
            // The control is unregistered first so the next language change does not overwrite the
            // custom text.
            RemoveTarget(textControl);
            textControl.text = string.Format(text, args);
        }

        void RootInterfaces.ILocalization.SetCustomText(Text textControl, string text)
        {
            RemoveTarget(textControl);
            textControl.text = text;
        }

        void RootInterfaces.ILocalization.Localize(TMP_Text textControl, LocalizationKey textKey, object[] args)
        {
            Localize(textControl, textKey.ToString(), args);
        }

        void RootInterfaces.ILocalization.Localize(TMP_Text textControl, LocalizationKeyKeeper textKey, object[] args)
        {
            Localize(textControl, textKey.GetLocalizationKey(), args);
        }

        void RootInterfaces.ILocalization.SetCustomText(TMP_Text textControl, string text, object[] args)
        {
            RemoveTarget(textControl);
            textControl.text = string.Format(text, args);
        }

        void RootInterfaces.ILocalization.SetCustomText(TMP_Text textControl, string text)
        {
            RemoveTarget(textControl);
            textControl.text = text;
        }

        #endregion

        #region Text

        private Language currentLanguage = Language.Undefined;
        /// <summary>
        /// Starts empty rather than null; a failed request sets it to null, which Localize(string)
        /// handles by creating a fresh dictionary.
        /// </summary>
        private Dictionary<string, string> currentLocalizationData = new Dictionary<string, string>();
        private List<LocalizationTarget> localizationTargets = new List<LocalizationTarget>();
        private List<LocalizationTargetTMP> localizationTargetsTMP = new List<LocalizationTargetTMP>();

        /// <summary>
        /// Registering replaces any earlier entry for the same control, so each control tracks one
        /// key; it renders now and again after every language request.
        /// </summary>
        private void Localize(Text textControl, string textKey, params object[] args)
        {
            var target = new LocalizationTarget{ textControl = textControl, key = textKey, arguments = args};
            RemoveTarget(textControl);
            localizationTargets.Add(target);
            Localize(target);
        }

        /// <summary>
        /// Returns false for a destroyed or null control so UpdateAllTargets can drop the entry.
        /// </summary>
        private bool Localize(LocalizationTarget target)
        {
            if (target.textControl != null)
            {
                target.textControl.text = Localize(target.key, target.arguments);
                UpdateTextControlFont(target.textControl);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Best-fit text asks for a null size, which the fonts provider answers with its fallback
        /// font. Otherwise the control's current size, say 14, picks that size's font for
        /// currentLanguage.
        /// </summary>
        private void UpdateTextControlFont(Text target)
        {
            short? fontSize = null;
            if (!target.resizeTextForBestFit)
            {
                fontSize = (short)target.fontSize;
            }
            target.font = Core_old.FontsProvider.GetFont(fontSize, currentLanguage);
        }

        private void RemoveTarget(Text textControlToRemove)
        {
            // Walks backwards so RemoveAt does not skip entries; entries whose control was
            // destroyed are pruned along the way.
            for (int i = localizationTargets.Count - 1; i >= 0; i--)
            {
                var item = localizationTargets[i];
                if ((item.textControl == null) || (item.textControl == textControlToRemove))
                {
                    localizationTargets.RemoveAt(i);
                }
            }
        }

        public class LocalizationTarget
        {
            public Text textControl;
            public string key;
            public object[] arguments;
        }

        #endregion

        #region TMP_Text

        private void Localize(TMP_Text textControl, string textKey, params object[] args)
        {
            var target = new LocalizationTargetTMP { textControl = textControl, key = textKey, arguments = args };
            RemoveTarget(textControl);
            localizationTargetsTMP.Add(target);
            Localize(target);
        }

        /// <summary>
        /// Unlike Text targets, TMP targets only receive text; their font is left unchanged.
        /// </summary>
        private bool Localize(LocalizationTargetTMP target)
        {
            if (target.textControl != null)
            {
                target.textControl.text = Localize(target.key, target.arguments);
                return true;
            }
            return false;
        }

        private void RemoveTarget(TMP_Text textControlToRemove)
        {
            for (int i = localizationTargetsTMP.Count - 1; i >= 0; i--)
            {
                var item = localizationTargetsTMP[i];
                if ((item.textControl == null) || (item.textControl == textControlToRemove))
                {
                    localizationTargetsTMP.RemoveAt(i);
                }
            }
        }

        public class LocalizationTargetTMP
        {
            public TMP_Text textControl;
            public string key;
            public object[] arguments;
        }
        #endregion

        /// <summary>
        /// Reverse loops let entries for destroyed controls be removed during the pass.
        /// </summary>
        private void UpdateAllTargets()
        {
            for (int i = localizationTargets.Count - 1; i >= 0; i--)
            {
                if (!Localize(localizationTargets[i]))
                {
                    localizationTargets.RemoveAt(i);
                }
            }

            for (int i = localizationTargetsTMP.Count - 1; i >= 0; i--)
            {
                if (!Localize(localizationTargetsTMP[i]))
                {
                    localizationTargetsTMP.RemoveAt(i);
                }
            }
        }
    }
}
