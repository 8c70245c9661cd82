/*
 * User access backed by a local cache, shaped like ITeams. The TryGetCached overloads return
 * cached lists or entries and report through their bool whether one was found. GetList, Get and
 * GetLight return promises and require a forceUpdateFromServer flag. The events carry a UserInfo
 * on creation and change, but only a GuidSerializable on deletion. Most of the other calls take
 * the same parameters as IServerAPI's user methods, but metadata here is addressed by the
 * UserMetaDataKey enum and read as a single string.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces
{
    public interface IUsers
    {
        event Action<UserInfo> OnCreated;
        event Action<UserInfo> OnChanged;
        event Action<GuidSerializable> OnDeleted;
        bool TryGetCached(out UsersList usersList);
        /// <summary>
        /// With a single Guid, the out parameter's type decides whether a UsersList.UserShortInfo
        /// or a full UserInfo is returned.
        /// </summary>
        bool TryGetCached(Guid userId, out UsersList.UserShortInfo userInfo);
        bool TryGetCached(Guid userId, out UserInfo userInfo);
        IPromise<UsersList> GetList(bool forceUpdateFromServer);
        IPromise<UserInfo> Get(Guid userId, bool forceUpdateFromServer);
        IPromise<UserInfoLight> GetLight(Guid userId, bool forceUpdateFromServer);
        IPromise Add(UserCreationKit user, bool useAdminPrivileges);
        IPromise ResetPassword(ResetPasswordMail mail);
        /// <summary>
        /// Completes a reset with the code and the new password, and yields a LoginResult the same
        /// way Login does.
        /// </summary>
        IPromise<LoginResult> ConfirmResetPassword(string eMail, string code, string newPassword);
        IPromise Edit(UserEditingKit user, bool useAdminPrivileges);
        IPromise SetAccessLevel(Guid userId, AccessLevel accessLevel);
        IPromise SetLock(Guid userId, bool isLocked);
        IPromise SetAvatar(Guid userId, Guid avatarId);
        IPromise SetPassword(Guid userId, string password);
        IPromise SetLanguage(Guid userId, Language language);
        IPromise Delete(Guid userId);
        IPromise<string> GetMetaData(Guid userId, UserMetaDataKey key);
        IPromise SetMetaData(Guid userId, UserMetaDataKey key, string value);
        IPromise DeleteMetaData(Guid userId, UserMetaDataKey key);
    }
}
