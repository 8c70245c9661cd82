/*
 * Reads and writes summary report settings and the team's report parts list as JSON. These are
 * stored either in global settings or in the current team's metadata. Team-scoped operations need
 * a logged-in user and otherwise reject with NotSupportedException. GetActiveSettings falls back
 * from team to global to the built-in default, moving on only when a lookup fails with
 * NotFoundException. GetSettings produces that NotFoundException when the stored text is empty.
 * GetPartsList likewise turns missing config into an empty list.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.Profile
{
    internal class SummaryReportWrapper : ISummaryReport
    {
        private readonly Profile profile;
        private readonly IData data;

        public SummaryReportWrapper(Profile profile, IData data)
        {
            this.profile = profile;
            this.data = data;
        }

        public IPromise<SummaryReportSettings> GetActiveSettings()
        {
            var result = Deferred<SummaryReportSettings>.GetFromPool();
            // Falls back in order: team present gives team, team missing with global present gives
            // global, both missing gives SummaryReportSettings.Default. Any other error at either
            // step rejects the result.
            GetSettings(SummaryReportSettings.Coverage.Team).Done(teamSettings =>
            {
                result.Resolve(teamSettings);
            }).Fail(ex1 =>
            {
                if (ex1 is NotFoundException)
                {
                    // try to load global
                    GetSettings(SummaryReportSettings.Coverage.Global).Done(globalSettings =>
                    {
                        result.Resolve(globalSettings);
                    }).Fail(ex2 =>
                    {
                        if (ex2 is NotFoundException)
                        {
                            result.Resolve(DTS.SummaryReportSettings.Default);
                        }
                        else
                        {
                            result.Reject(ex2);
                        }
                    });
                }
                else
                {
                    result.Reject(ex1);
                }
            });
            return result;
        }

        public IPromise<SummaryReportSettings> GetSettings(SummaryReportSettings.Coverage coverage)
        {
            var result = Deferred<SummaryReportSettings>.GetFromPool();
            GetRaw(coverage).Done(json =>
            {
                // Null or empty stored text counts as absent and becomes a NotFoundException,
                // which GetActiveSettings reads as a signal to try the next source.
                if (string.IsNullOrEmpty(json))
                    result.Reject(new NotFoundException());
                else
                {
                    // A parse failure is logged with the raw text and rejected with the parse
                    // exception. Because that is not a NotFoundException, GetActiveSettings stops
                    // there instead of falling back.
                    try
                    {
                        result.Resolve(JsonUtility.FromJson<SummaryReportSettings>(json));
                    }
                    catch (Exception ex)
                    {
                        Collector.LogWarning(null, $"json file failed to parse: {json}");
                        result.Reject(ex);
                    }
                }
            }).Fail(ex =>
            {
                result.Reject(ex);
            });
            return result;
        }

        public IPromise Save(SummaryReportSettings.Coverage coverage, SummaryReportSettings settings)
        {
            var json = JsonUtility.ToJson(settings);
            // Global settings go under a private settings key; team settings go into the metadata
            // of the current team's id.
            switch (coverage)
            {
                case SummaryReportSettings.Coverage.Global:
                    return data.Settings.Set(SettingPrivateKey.SummaryReportSettings, json);
                case SummaryReportSettings.Coverage.Team:
                    if (!profile.UserExists.Value)
                        return Deferred.Rejected(new NotSupportedException($"can't save {nameof(SummaryReportSettings)} of team without logging in"));
                    return data.Teams.SetMetaData(profile.CurrentTeamInfo.Value.id, TeamMetaDataKey.SummaryReportSettings, json);
                default:
                    return Deferred.Rejected(new NotSupportedException($"coverage of type {coverage} not supported"));
            }
        }

        public IPromise<SummaryReportPartsList> GetPartsList()
        {
            // Without a user the call rejects at once, without contacting the data layer.
            if (!profile.UserExists.Value)
                return Deferred<SummaryReportPartsList>.Rejected(new NotSupportedException($"can't load {nameof(TeamMetaDataKey.SummaryReportConfig)} of team without logging in"));
            var result = Deferred<SummaryReportPartsList>.GetFromPool();
            
            data.Teams.GetMetaData(profile.CurrentTeamInfo.Value.id, TeamMetaDataKey.SummaryReportConfig).Done(json =>
            {
                if (string.IsNullOrEmpty(json))
                    result.Reject(new NotFoundException());
                else
                {
                    try
                    {
                        result.Resolve(JsonUtility.FromJson<SummaryReportPartsList>(json));
                    }
                    catch (Exception ex)
                    {
                        Collector.LogWarning(null, $"json file failed to parse: {json}");
                        result.Reject(ex);
                    }
                }
            }).Fail(ex =>
            {
                result.Reject(ex);
            });
            // A second deferred translates the first: NotFoundException becomes an empty parts
            // list, other errors pass through unchanged.
            var res = Deferred<SummaryReportPartsList>.GetFromPool();
            result.Done(pl =>
            {
                res.Resolve(pl);
            });
            result.Fail(ex =>
            {
                if (ex is NotFoundException)
                    res.Resolve(new SummaryReportPartsList{parts = new List<SummaryReportPartsList.PartConfig>()});
                else
                    res.Reject(ex);
            });
            return res; 
        }

        public IPromise Save(SummaryReportPartsList partsList)
        {
            if (!profile.UserExists.Value)
                return Deferred.Rejected(new NotSupportedException($"can't save {nameof(TeamMetaDataKey.SummaryReportConfig)} of team without logging in"));
            return data.Teams.SetMetaData(profile.CurrentTeamInfo.Value.id, TeamMetaDataKey.SummaryReportConfig, JsonUtility.ToJson(partsList));
        }

        /// <summary>
        /// Returns the raw stored JSON for the coverage, or a rejected promise when the coverage is
        /// unknown or a team lookup is made without a user.
        /// </summary>
        private IPromise<string> GetRaw(SummaryReportSettings.Coverage coverage)
        {
            switch (coverage)
            {
                case SummaryReportSettings.Coverage.Global:
                    return data.Settings.Get(SettingPrivateKey.SummaryReportSettings);
                case SummaryReportSettings.Coverage.Team:
                    // When nobody is logged in this rejects with NotSupportedException rather than
                    // NotFoundException, so GetActiveSettings rejects instead of falling back to
                    // global settings.
                    if (!profile.UserExists.Value)
                        return Deferred<string>.Rejected(new NotSupportedException($"can't load {nameof(SummaryReportSettings)} of team without logging in"));
                    return data.Teams.GetMetaData(profile.CurrentTeamInfo.Value.id, TeamMetaDataKey.SummaryReportSettings);
                default:
                    return Deferred<string>.Rejected(new NotSupportedException($"coverage of type {coverage} not supported"));
            }
        }
    }
}
