/*
 * Keeps three local caches (the team list, per-team details and per-team metadata) in step with
 * the server API. Reads try memory first, then ask the server and save the reply. If the server
 * call fails with a DisconnectException, they fall back to the disk copy, except when a server
 * refresh was forced. Writes call the server first, and only when that promise succeeds do they
 * edit the caches and raise OnCreated, OnChanged or OnDeleted. The internal Handle methods apply
 * the same cache edits and notifications.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Teams : ITeams
    {
        private readonly Data data;
        /// <summary>
        /// Holds the whole team list as one entry; the two multi caches below are always keyed by
        /// teamId.ToString().
        /// </summary>
        private readonly ISmartCacheSingle<TeamsList> teamListCache;
        private readonly ISmartCacheMulti<TeamInfo> teamsCache;
        private readonly ISmartCacheMulti<KeyValuePairs> teamsMetaDataCache;

        /// <summary>
        /// Each event starts with a no-op handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<TeamInfo> OnCreated = _ => { };
        public event Action<TeamInfo> OnChanged = _ => { };
        public event Action<GuidSerializable> OnDeleted = _ => { };

        public Teams(Data data, ILocalCache localCache)
        {
            this.data = data;
            teamListCache = localCache.CreateSmartCacheSingleJson<TeamsList>("teams.json");
            teamsCache = localCache.CreateSmartCacheMultiJson<TeamInfo>("team-{0}.json");
            teamsMetaDataCache = localCache.CreateSmartCacheMultiJson<KeyValuePairs>("team-{0}-meta.json");
        }

        public bool TryGetCached(out TeamsList teamsList) => teamListCache.TryLoadFromMemory(out teamsList);

        /// <summary>
        /// Checks only the in-memory list, with no disk or server access, and returns the first
        /// entry whose id matches.
        /// </summary>
        public bool TryGetCached(Guid teamId, out TeamsList.TeamShortInfo teamInfo)
        {
            if (teamListCache.TryLoadFromMemory(out var teamsList))
                foreach (var t in teamsList.teams)
                {
                    if ((Guid) t.id != teamId) continue;

                    teamInfo = t;
                    return true;
                }

            teamInfo = default;
            return false;
        }
        public bool TryGetCached(Guid teamId, out TeamInfo teamInfo) => teamsCache.TryLoadFromMemory(teamId.ToString(), out teamInfo);

        /// <summary>
        /// Finds a teammate only if that team's details are already in memory; an unloaded team
        /// gives false.
        /// </summary>
        public bool TryGetCached(Guid teamId, Guid userId, out UserSummary userSummary)
        {
            if (teamsCache.TryLoadFromMemory(teamId.ToString(), out var teamInfo))
                foreach (var t in teamInfo.GetAsUserSummaries())
                {
                    if (t.id != userId) continue;

                    userSummary = t;
                    return true;
                }

            userSummary = default;
            return false;
        }

        /// <summary>
        /// Scans the teams in list order and returns the first teammate with this id. Teams whose
        /// details are not in memory are skipped silently.
        /// </summary>
        public bool TryGetCached(Guid userId, out UserSummary userSummary)
        {
            if (teamListCache.TryLoadFromMemory(out var teamsList))
                foreach (var t in teamsList.teams)
                {
                    if (teamsCache.TryLoadFromMemory(t.id.ToString(), out var teamInfo))
                        foreach (var x in teamInfo.GetAsUserSummaries())
                        {
                            if (x.id != userId) continue;

                            userSummary = x;
                            return true;
                        }
                }

            userSummary = default;
            return false;
        }

        public IPromise<TeamsList> GetList(bool forceUpdateFromServer)
        {
            // A forced refresh skips the memory copy and always goes to the server.
            if (!forceUpdateFromServer && teamListCache.TryLoadFromMemory(out var teamsList))
                return Deferred<TeamsList>.Resolved(teamsList);

            var resultPromise = Deferred<TeamsList>.GetFromPool();

            data.ServerAPI.GetTeams().Done(teamsList2 =>
            {
                teamListCache.Save(teamsList2);
                resultPromise.Resolve(teamsList2);
            }).Fail(ex =>
            {
                // The disk fallback applies only to an unforced read that failed on disconnect. A
                // forced refresh rejects instead, so the caller sees the failure rather than
                // possibly stale data.
                if (!forceUpdateFromServer && ex is DisconnectException &&
                    teamListCache.TryLoadFromDisk(out var teamsList3))
                    resultPromise.Resolve(teamsList3);
                else
                    resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise<TeamInfo> Get(Guid teamId, bool forceUpdateFromServer = false)
        {
            if (!forceUpdateFromServer && teamsCache.TryLoadFromMemory(teamId.ToString(), out var teamInfo))
                return Deferred<TeamInfo>.Resolved(teamInfo);

            var resultPromise = Deferred<TeamInfo>.GetFromPool();

            // The server reply is saved under the team id before the promise resolves, so later
            // unforced reads can be served from the cache.
            data.ServerAPI.GetTeam(teamId).Done(teamInfo2 =>
            {
                teamsCache.Save(teamId.ToString(), teamInfo2);
                resultPromise.Resolve(teamInfo2);
            }).Fail(ex =>
            {
                if (!forceUpdateFromServer && ex is DisconnectException &&
                    teamsCache.TryLoadFromDisk(teamId.ToString(), out var teamInfo3))
                    resultPromise.Resolve(teamInfo3);
                else
                    resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise Add(TeamCreationKit team)
        {
            var post = data.ServerAPI.AddTeam(team);

            post.Done(() =>
            {
                // The cached details are built locally from the creation kit rather than fetched
                // back from the server.
                var teamInfo = new TeamInfo(team);
                teamsCache.Save(team.id.ToString(), teamInfo);

                // The team list gets a short entry built from the same kit, keeping list and
                // details consistent.
                teamListCache.Edit(list =>
                {
                    var teamShortInfo =
                        new TeamsList.TeamShortInfo(team.id, team.name, team.isAutogenerated, team.logoId);
                    list.Add(teamShortInfo);
                    return list;
                });

                OnCreated(teamInfo);
            });

            return post;
        }

        public IPromise Edit(TeamEditingKit team)
        {
            var post = data.ServerAPI.EditTeam(team);

            post.Done(() =>
            {
                // Copies only the editable fields onto the cached details; teammates and client
                // ids are left as they were.
                teamsCache.Edit(team.id.ToString(), teamInfo =>
                {
                    teamInfo.name = team.name;
                    teamInfo.logoId = team.logoId;
                    teamInfo.isAutogenerated = team.isAutogenerated;
                    teamInfo.showDocuments = team.showDocuments;
                    teamInfo.externalRendererEnabled = team.externalRendererEnabled;
                    return teamInfo;
                });

                teamListCache.Edit(list =>
                {
                    // Removing by id before adding replaces the short entry instead of adding a
                    // second entry for the same team.
                    list.Remove(team.id);
                    list.Add(new TeamsList.TeamShortInfo(team.id, team.name, team.isAutogenerated, team.logoId));
                    return list;
                });

                // Re-reads the team unforced to hand OnChanged a TeamInfo. This returns the
                // in-memory copy if one is loaded, and otherwise fetches it.
                Get(team.id, false).Done(OnChanged);
            });

            return post;
        }

        public IPromise Delete(Guid teamId)
        {
            var delete = data.ServerAPI.DeleteTeam(teamId);

            delete.Done(() =>
            {
                teamsCache.Delete(teamId.ToString());

                teamListCache.Edit(list =>
                {
                    list.Remove(teamId);
                    return list;
                });

                // The Guid is passed where a GuidSerializable is expected, so it is converted at
                // this call.
                OnDeleted(teamId);
            });

            return delete;
        }

        public IPromise AddUser(Guid teamId, TeamInfo.Teammate user)
        {
            // The server receives only the user id, while the full Teammate object is what gets
            // stored in the cache.
            var promise = data.ServerAPI.AddUserToTeam(teamId, user.userId);

            promise.Done(() => { HandleNewTeammate(teamId, user); });

            return promise;
        }

        public IPromise RemoveUser(Guid teamId, Guid userId)
        {
            var promise = data.ServerAPI.RemoveUserFromTeam(teamId, userId);

            promise.Done(() => { HandleTeammateDelete(teamId, userId); });

            return promise;
        }

        public IPromise AddClient(Guid teamId, Guid clientId, bool useAdminPrivileges)
        {
            // useAdminPrivileges only reaches the server; the cache records nothing but the client
            // id.
            var promise = data.ServerAPI.AddClientToTeam(teamId, clientId, useAdminPrivileges);

            promise.Done(() =>
            {
                teamsCache.Edit(teamId.ToString(), teamInfo =>
                {
                    teamInfo.clientIds.Add(clientId);
                    return teamInfo;
                });
                Get(teamId, false).Done(OnChanged);
            });

            return promise;
        }

        public IPromise MergeTeams(Guid targetTeamId, Guid donorTeamId)
        {
            var result = Deferred.GetFromPool();

            // The donor is fetched with a forced refresh, so the merge works from the server's
            // current membership.
            Get(donorTeamId, true).Done(donorTeam =>
            {
                var users = new List<IPromise>();

                // Each donor teammate yields two promises: an add to the target team and a raise
                // to Admin access. For example, a donor with 2 teammates and 1 client queues 2×2 +
                // 1 + 1 (the delete) = 6 promises.
                foreach (var t in donorTeam.teammates)
                {
                    users.Add(AddUser(targetTeamId, t));
                    users.Add(data.UsersInt.SetAccessLevel(t.userId, AccessLevel.Admin));
                }

                foreach (var x in donorTeam.clientIds) users.Add(AddClient(targetTeamId, x, true));

                // The delete is started in the same pass as the adds, not after they finish. The
                // result settles as Deferred.All over all of them settles.
                users.Add(Delete(donorTeamId));

                Deferred.All(users).Done(() => result.Resolve()).Fail(ex => result.Reject(ex));
            }).Fail(ex => result.Reject(ex));

            return result;
        }

        public IPromise<KeyValuePairs> GetMetaDataAll(Guid teamId)
        {
            // There is no force option here: a metadata pack already in memory is always returned
            // as is.
            if (teamsMetaDataCache.TryLoadFromMemory(teamId.ToString(), out var metaData))
                return Deferred<KeyValuePairs>.Resolved(metaData);

            var resultPromise = Deferred<KeyValuePairs>.GetFromPool();

            data.ServerAPI.GetTeamMetaDataAll(teamId).Done(pack2 =>
            {
                teamsMetaDataCache.Save(teamId.ToString(), pack2);
                resultPromise.Resolve(pack2);
            }).Fail(ex =>
            {
                // As with the other reads, only a disconnect falls back to the disk copy; any
                // other error rejects.
                if (ex is DisconnectException &&
                    teamsMetaDataCache.TryLoadFromDisk(teamId.ToString(), out var metaData2))
                    resultPromise.Resolve(metaData2);
                else resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise<string> GetMetaData(Guid teamId, TeamMetaDataKey key)
        {
            var result = Deferred<string>.GetFromPool();

            GetMetaDataAll(teamId).Done(dictionary =>
            {
                // The key name is the enum value's ToString(). A missing key rejects with
                // NotFoundException rather than resolving with null.
                if (dictionary.TryGet(key.ToString(), out var value))
                    result.Resolve(value);
                else
                    result.Reject(new NotFoundException());
            }).Fail(ex => result.Reject(ex));

            return result;
        }

        public IPromise SetMetaData(Guid teamId, TeamMetaDataKey key, string value)
        {
            var keyString = key.ToString();
            var promise = data.ServerAPI.SetTeamMetaData(teamId, keyString, value);

            promise.Done(() =>
            {
                // The cached pack is edited only after the server has accepted the value, so a
                // failed call leaves the cache untouched.
                teamsMetaDataCache.Edit(teamId.ToString(), pack =>
                {
                    pack.Set(keyString, value);
                    return pack;
                });
            });

            return promise;
        }


        public IPromise DeleteMetaData(Guid teamId, TeamMetaDataKey key)
        {
            var result = Deferred.GetFromPool();
            var keyString = key.ToString();

            // A NotFoundException from the server counts as success, so deleting a key that is
            // already absent still resolves.
            data.ServerAPI.DeleteTeamMetaData(teamId, keyString).Done(() => { result.Resolve(); }).Fail(ex =>
            {
                if (ex is NotFoundException)
                    result.Resolve();
                else
                    result.Reject(ex);
            });

            // The cache edit is attached to the wrapped result, so it also runs in the NotFound
            // case, keeping cache and server in agreement.
            result.Done(() =>
            {
                teamsMetaDataCache.Edit(teamId.ToString(), pack =>
                {
                    pack.Delete(keyString);
                    return pack;
                });
            });

            return result;
        }

        /// <summary>
        /// Appends the teammate as given to the cached details, then raises OnChanged through an
        /// unforced Get.
        /// </summary>
        internal void HandleNewTeammate(GuidSerializable teamId, TeamInfo.Teammate teammate)
        {
            teamsCache.Edit(teamId.ToString(), teamInfo =>
            {
                teamInfo.teammates.Add(teammate);
                return teamInfo;
            });
            Get(teamId, false).Done(OnChanged);
        }

        internal void HandleUserDelete(Guid userId)
        {
            var teamsAffected = new List<Guid>();

            // The outer edit is used only to walk the cached team list, which is returned
            // unchanged. Each team's details have every entry for the user removed.
            teamListCache.Edit(teamList =>
            {
                foreach (var team in teamList.teams)
                    teamsCache.Edit(team.id.ToString(),
                        teamInfo =>
                        {
                            // teamsAffected is filled inside the Edit callbacks and read after
                            // them, so only teams recorded by then raise OnChanged.
                            if (teamInfo.teammates.RemoveAll(x => x.userId == userId) > 0) teamsAffected.Add(team.id);
                            return teamInfo;
                        });

                return teamList;
            });

            // One OnChanged is raised per affected team, each from an unforced Get of that team.
            foreach (var t in teamsAffected) Get(t, false).Done(OnChanged);
        }

        internal void HandleTeammateDelete(Guid teamId, Guid userId)
        {
            var removedCount = 0;

            teamsCache.Edit(teamId.ToString(), teamInfo =>
            {
                // removedCount is captured from the edit callback, so OnChanged is raised only
                // when at least one entry for the user was actually removed.
                removedCount = teamInfo.teammates.RemoveAll(x => x.userId == userId);
                return teamInfo;
            });

            if (removedCount > 0) Get(teamId, false).Done(OnChanged);
        }
    }
}
