/*
 * Holds the project's list of localizations, each a language with an ordered list of language pack
 * names, read with JsonUtility from the LocalizationSettings private setting. GetFromServer
 * retries every five seconds after an empty or failed response, and its promise never rejects.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.Localization
{
    public class ProjectLocalization
    {
        [Serializable]
        public class Localization
        {
            [SerializeField]
            public Language Language;
            [SerializeField]
            public string[] LanguagePackNames;
        }

        [SerializeField]
        public Localization[] Localizations;


        public static IPromise<ProjectLocalization> GetFromServer()
        {
            Deferred<ProjectLocalization> deferred = new Deferred<ProjectLocalization>();

            Action attempt = null;
            // The action is declared null first because a lambda cannot refer to a local in that
            // local's own initializer; the reference lets the timer schedule the next attempt.
            attempt = new Action(() =>
            {
                Root.Root.Data.Settings.Get(SettingPrivateKey.LocalizationSettings)
                    .Done(json =>
                    {
                        if (string.IsNullOrEmpty(json))
                        {
                            Debug.LogError("Receiving project localization settings from server failed (no LocalizationSettings found)");
                            Common.Timers.Timers.Wait(5f).Done(attempt);
                            return;
                        }

                        deferred.Resolve(ProjectLocalization.FromJson(json));
                    })
                    .Fail(ex =>
                    {
                        Debug.LogError("Receiving project localization settings from server failed (failed to retrieve settings)");
                        Debug.LogException(ex);
                        Common.Timers.Timers.Wait(5f).Done(attempt);
                    });
            });

            attempt();
            return deferred;
        }

        public static ProjectLocalization FromJson(string input)
        {
            // Empty or null input yields an instance with an empty array instead of a null
            // Localizations field.
            if (!string.IsNullOrEmpty(input))
            {
                return JsonUtility.FromJson<ProjectLocalization>(input);
            }

            return new ProjectLocalization { Localizations = new Localization[] { } };
        }

        public string GetAsJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
