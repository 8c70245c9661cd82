/*
 * Team access backed by a local cache. The TryGetCached overloads answer synchronously and report
 * through their bool whether an entry was found. GetList and Get return promises and take a
 * forceUpdateFromServer flag. The events carry a TeamInfo on creation and change, but only a
 * GuidSerializable on deletion.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    public interface ITeams
    {
        event Action<TeamInfo> OnCreated;
        event Action<TeamInfo> OnChanged;
        event Action<GuidSerializable> OnDeleted;
        bool TryGetCached(out TeamsList teamsList);
        /// <summary>
        /// The single-Guid overloads differ only in the out type: the Guid names a team for
        /// TeamShortInfo and TeamInfo, but a user for the UserSummary overload.
        /// </summary>
        bool TryGetCached(Guid teamId, out TeamsList.TeamShortInfo teamInfo);
        bool TryGetCached(Guid teamId, out TeamInfo teamInfo);
        bool TryGetCached(Guid teamId, Guid userId, out UserSummary userSummary);
        bool TryGetCached(Guid userId, out UserSummary userSummary);
        IPromise<TeamsList> GetList(bool forceUpdateFromServer);
        /// <summary>
        /// Here forceUpdateFromServer defaults to false, whereas GetList requires it.
        /// </summary>
        IPromise<TeamInfo> Get(Guid teamId, bool forceUpdateFromServer = false);
        IPromise Add(TeamCreationKit team);
        IPromise Edit(TeamEditingKit team);
        IPromise Delete(Guid teamId);
        /// <summary>
        /// AddUser takes a whole TeamInfo.Teammate, while RemoveUser takes only the user's Guid.
        /// </summary>
        IPromise AddUser(Guid teamId, TeamInfo.Teammate user);
        IPromise RemoveUser(Guid teamId, Guid userId);
        IPromise AddClient(Guid teamId, Guid clientId, bool useAdminPrivileges);
        IPromise MergeTeams(Guid targetTeamId, Guid donorTeamId);
        /// <summary>
        /// Metadata is addressed by the TeamMetaDataKey enum and read as a single string, unlike
        /// IServerAPI's string keys and KeyValuePairs.
        /// </summary>
        IPromise<string> GetMetaData(Guid teamId, TeamMetaDataKey key);
        IPromise SetMetaData(Guid teamId, TeamMetaDataKey key, string value);
        IPromise DeleteMetaData(Guid teamId, TeamMetaDataKey key);
    }
}
