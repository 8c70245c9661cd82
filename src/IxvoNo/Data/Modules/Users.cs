/*
 * Wraps the server's user API with three local JSON caches: one for the whole user list, one per
 * user for full info, and one per user for metadata key/value pairs. Reads check memory first
 * unless forced, then ask the server and save the reply. On a DisconnectException they fall back
 * to the disk copy. Writes go to the server first, and only after it succeeds do they patch the
 * caches, notify the teams module and raise OnCreated, OnChanged or OnDeleted. Each write method
 * hands back a promise whose Done handler does this follow-up work.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules {
    public class Users : IUsers {
        /// <summary>
        /// Each event starts with an empty handler, so Invoke works even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<UserInfo> OnCreated = _ => { };
        public event Action<UserInfo> OnChanged = _ => { };
        public event Action<GuidSerializable> OnDeleted = _ => { };

        private readonly Data data;

        /// <summary>
        /// Holds the whole list of short user entries as one cached object.
        /// </summary>
        private readonly ISmartCacheSingle<UsersList> userListCache;
        /// <summary>
        /// Full user info, keyed by userId.ToString() throughout this class.
        /// </summary>
        private readonly ISmartCacheMulti<UserInfo> usersCache;
        private readonly ISmartCacheMulti<KeyValuePairs> usersMetaDataCache;

        public Users(Data data, ILocalCache localCache) {
            this.data = data;

            // The single cache lives in one file for the whole list.
            userListCache = localCache.CreateSmartCacheSingleJson<UsersList>("users.json");

            // The {0} slot takes the per-user key, and metadata uses a separate file pattern, so
            // the two are cached and invalidated independently.
            usersCache = localCache.CreateSmartCacheMultiJson<UserInfo>("user-{0}.json");
            usersMetaDataCache = localCache.CreateSmartCacheMultiJson<KeyValuePairs>("user-{0}-meta.json");
        }

        /// <summary>
        /// Reads memory only and never touches disk or the server.
        /// </summary>
        public bool TryGetCached(out UsersList usersList) {
            return userListCache.TryLoadFromMemory(out usersList);
        }

        /// <summary>
        /// Scans the in-memory list for the first entry whose id, cast to Guid, matches. It gives
        /// default and false when the list is not in memory or no entry matches.
        /// </summary>
        public bool TryGetCached(Guid userId, out UsersList.UserShortInfo userInfo) {
            if (userListCache.TryLoadFromMemory(out UsersList usersList))
                foreach (UsersList.UserShortInfo usersListUserInfo in usersList.users)
                    if ((Guid)usersListUserInfo.id == userId) {
                        userInfo = usersListUserInfo;
                        return true;
                    }
            userInfo = default;
            return false;
        }

        /// <summary>
        /// Memory-only lookup of full info; no disk or server fallback.
        /// </summary>
        public bool TryGetCached(Guid userId, out UserInfo userInfo) {
            return usersCache.TryLoadFromMemory(userId.ToString(), out userInfo);
        }

        /// <summary>
        /// With forceUpdateFromServer false, a memory hit returns an already resolved promise and
        /// skips the network. Otherwise the server reply is saved to the cache before the caller
        /// sees it.
        /// </summary>
        public IPromise<UsersList> GetList(bool forceUpdateFromServer) {
            if (!forceUpdateFromServer && userListCache.TryLoadFromMemory(out UsersList usersListLocal)) return Deferred<UsersList>.Resolved(usersListLocal);

            // A pooled Deferred bridges the server promise to the caller so the Fail handler can
            // turn some errors into success.
            Deferred<UsersList> resultPromise = Deferred<UsersList>.GetFromPool();
            data.ServerAPI.GetUsers()
                .Done(usersList => {
                    userListCache.Save(usersList);
                    resultPromise.Resolve(usersList);
                })
                .Fail(ex => {
                    // Disk fallback needs all three conditions: not forced, a disconnect, and a
                    // disk copy. For example, a forced refresh while offline rejects even if a
                    // disk copy exists, and any non-disconnect error always rejects.
                    if (!forceUpdateFromServer && ex is DisconnectException && userListCache.TryLoadFromDisk(out UsersList usersList)) {
                        resultPromise.Resolve(usersList);
                        return;
                    }

                    resultPromise.Reject(ex);
                });

            return resultPromise;
        }

        /// <summary>
        /// Same memory, server, then disk flow as GetList, but per user and keyed by the id string.
        /// </summary>
        public IPromise<UserInfo> Get(Guid userId, bool forceUpdateFromServer) {
            if (!forceUpdateFromServer && usersCache.TryLoadFromMemory(userId.ToString(), out UserInfo userInfo)) return Deferred<UserInfo>.Resolved(userInfo);

            Deferred<UserInfo> resultPromise = Deferred<UserInfo>.GetFromPool();
            data.ServerAPI.GetUser(userId)
                .Done(userInfo => {
                    usersCache.Save(userId.ToString(), userInfo);
                    resultPromise.Resolve(userInfo);
                })
                .Fail(ex => {
                    if (!forceUpdateFromServer && ex is DisconnectException && usersCache.TryLoadFromDisk(userId.ToString(), out UserInfo userInfo)) {
                        resultPromise.Resolve(userInfo);
                        return;
                    }

                    resultPromise.Reject(ex);
                });

            return resultPromise;
        }

        /// <summary>
        /// A memory hit returns the cached full UserInfo as a UserInfoLight. The light reply from
        /// the server is not saved, because the cache holds full UserInfo. On a disconnect it falls
        /// back to the full disk copy.
        /// </summary>
        public IPromise<UserInfoLight> GetLight(Guid userId, bool forceUpdateFromServer) {
            if (!forceUpdateFromServer && usersCache.TryLoadFromMemory(userId.ToString(), out UserInfo userInfo)) return Deferred<UserInfoLight>.Resolved(userInfo);

            Deferred<UserInfoLight> resultPromise = Deferred<UserInfoLight>.GetFromPool();
            data.ServerAPI.GetUserLight(userId)
                .Done(userInfo => { resultPromise.Resolve(userInfo); })
                .Fail(ex => {
                    if (!forceUpdateFromServer && ex is DisconnectException && usersCache.TryLoadFromDisk(userId.ToString(), out UserInfo userInfo)) {
                        resultPromise.Resolve(userInfo);
                        return;
                    }

                    resultPromise.Reject(ex);
                });

            return resultPromise;
        }

        /// <summary>
        /// After the server accepts the user, this builds UserInfo from the creation kit and caches
        /// it. It then appends a short entry to the cached list, hands the teammate to the teams
        /// module and raises OnCreated.
        /// </summary>
        public IPromise Add(UserCreationKit user, bool useAdminPrivileges) {
            IPromise promise = data.ServerAPI.AddUser(user, useAdminPrivileges);
            promise.Done(() => {
                var userInfo = new UserInfo(user);
                usersCache.Save(user.id.ToString(), userInfo);

                userListCache.Edit(list => {
                    // The entry's team flag is simply the inverse of useAdminPrivileges.
                    var isMemberOfAutoGeneratedTeam = !useAdminPrivileges;
                    var newUserListItem = new UsersList.UserShortInfo(user.id, user.displayName, user.eMail, isMemberOfAutoGeneratedTeam, user.avatarId);
                    list.Add(newUserListItem);
                    return list;
                });

                data.TeamsInt.HandleNewTeammate(user.teamId, new TeamInfo.Teammate(userInfo));

                OnCreated.Invoke(userInfo);
            });
            return promise;
        }

        /// <summary>
        /// Pass-through to the server with no cache or event side effects.
        /// </summary>
        public IPromise ResetPassword(ResetPasswordMail mail) {
            return data.ServerAPI.ResetPassword(mail);
        }

        /// <summary>
        /// Also a pass-through; the login result comes straight from the server.
        /// </summary>
        public IPromise<LoginResult> ConfirmResetPassword(string eMail, string code, string newPassword) {
            return data.ServerAPI.ResetPasswordConfirm(eMail, code, newPassword);
        }

        /// <summary>
        /// Only displayName, eMail and avatarId are patched in the cached full info.
        /// </summary>
        public IPromise Edit(UserEditingKit user, bool useAdminPrivileges) {
            IPromise promise = data.ServerAPI.EditUser(user, useAdminPrivileges);
            promise.Done(() => {
                usersCache.Edit(user.id.ToString(), userInfo => {
                    userInfo.displayName = user.displayName;
                    userInfo.eMail = user.eMail;
                    userInfo.avatarId = user.avatarId;
                    return userInfo;
                });
                // Unforced Get returns the patched memory copy when one exists, or fetches from
                // the server otherwise. OnChanged then gets whichever it resolves with.
                Get(user.id, false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// Patches accessLevel in the cached info after the server accepts it, then raises
        /// OnChanged through Get.
        /// </summary>
        public IPromise SetAccessLevel(Guid userId, AccessLevel accessLevel) {
            IPromise promise = data.ServerAPI.SetUserAccessLevel(userId, accessLevel);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.accessLevel = accessLevel;
                    return userInfo;
                });
                Get(userId, false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// Same pattern for the blocked flag.
        /// </summary>
        public IPromise SetLock(Guid userId, bool isLocked) {
            IPromise promise = data.ServerAPI.SetUserLock(userId, isLocked);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.isBlocked = isLocked;
                    return userInfo;
                });
                Get(userId, false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// Same pattern for the avatar id.
        /// </summary>
        public IPromise SetAvatar(Guid userId, Guid avatarId) {
            IPromise promise = data.ServerAPI.SetUserAvatar(userId, avatarId);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.avatarId = avatarId;
                    return userInfo;
                });
                Get(userId, false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// No cached field holds the password, so nothing is patched and no event is raised.
        /// </summary>
        public IPromise SetPassword(Guid userId, string password) {
            return data.ServerAPI.SetUserPassword(userId, password);
        }

        /// <summary>
        /// Same patch-then-notify pattern for the language.
        /// </summary>
        public IPromise SetLanguage(Guid userId, Language language) {
            IPromise promise = data.ServerAPI.SetUserLanguage(userId, language);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.language = language;
                    return userInfo;
                });
                Get(userId, false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// On success this drops the cached full info, removes the id from the cached list, tells
        /// the teams module and raises OnDeleted.
        /// </summary>
        public IPromise Delete(Guid userId) {
            IPromise promise = data.ServerAPI.DeleteUser(userId);
            promise.Done(() => {
                usersCache.Delete(userId.ToString());

                userListCache.Edit(list => {
                    list.Remove(userId);
                    return list;
                });

                data.TeamsInt.HandleUserDelete(userId);
                // The Guid is passed where the event expects a GuidSerializable.
                OnDeleted.Invoke(userId);
            });
            return promise;
        }

        /// <summary>
        /// Unlike the other getters there is no force flag. Any memory hit is returned, and a
        /// disconnect always allows the disk fallback.
        /// </summary>
        public IPromise<KeyValuePairs> GetMetaDataAll(Guid userId) {
            if (usersMetaDataCache.TryLoadFromMemory(userId.ToString(), out KeyValuePairs pack)) return Deferred<KeyValuePairs>.Resolved(pack);

            Deferred<KeyValuePairs> resultPromise = Deferred<KeyValuePairs>.GetFromPool();
            data.ServerAPI.GetUserMetaDataAll(userId)
                .Done(pack => {
                    usersMetaDataCache.Save(userId.ToString(), pack);
                    resultPromise.Resolve(pack);
                })
                .Fail(ex => {
                    if (ex is DisconnectException && usersMetaDataCache.TryLoadFromDisk(userId.ToString(), out KeyValuePairs pack)) {
                        resultPromise.Resolve(pack);
                        return;
                    }

                    resultPromise.Reject(ex);
                });

            return resultPromise;
        }

        /// <summary>
        /// Builds on GetMetaDataAll, so it shares its caching, and picks out one value by the
        /// enum's name.
        /// </summary>
        public IPromise<string> GetMetaData(Guid userId, UserMetaDataKey key) {
            Deferred<string> result = Deferred<string>.GetFromPool();

            GetMetaDataAll(userId)
                .Done(dictionary => {
                    // A pack without the key rejects with NotFoundException rather than resolving
                    // with null.
                    if (dictionary.TryGet(key.ToString(), out string val))
                        result.Resolve(val);
                    else result.Reject(new NotFoundException());
                })
                .Fail(ex => { result.Reject(ex); });

            return result;
        }

        /// <summary>
        /// The enum name becomes the string key, and the cached pack is updated only after the
        /// server accepts the value.
        /// </summary>
        public IPromise SetMetaData(Guid userId, UserMetaDataKey key, string value) {
            var keyString = key.ToString();
            IPromise netPromise = data.ServerAPI.SetUserMetaData(userId, keyString, value);
            netPromise.Done(() => {
                usersMetaDataCache.Edit(userId.ToString(), pack => {
                    pack.Set(keyString, value);
                    return pack;
                });
            });
            return netPromise;
        }

        /// <summary>
        /// A NotFoundException from the server counts as success, since the key is already gone.
        /// </summary>
        public IPromise DeleteMetaData(Guid userId, UserMetaDataKey key) {
            Deferred result = Deferred.GetFromPool();

            var keyString = key.ToString();
            data.ServerAPI.DeleteUserMetaData(userId, keyString)
                .Done(() => { result.Resolve(); })
                .Fail(ex => {
                    if (ex is NotFoundException) {
                        result.Resolve();
                        return;
                    }

                    result.Reject(ex);
                });
            // This is attached to result rather than the server promise, so the cached key is also
            // removed in the not-found case.
            result.Done(() => {
                usersMetaDataCache.Edit(userId.ToString(), pack => {
                    pack.Delete(keyString);
                    return pack;
                });
            });
            return result;
        }
    }
}
