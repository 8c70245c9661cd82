/*
 * Every sign-in path runs through SignIn, which loads the user and team, makes them current,
 * stores them in the local cache and installs the Reloginer. An attempt counter and a cancel flag
 * let a late reply from an abandoned attempt be dropped. loginInProgress guards both manual
 * sign-in and the automatic relogin in OnConnectionStateChanged, and the login lock blocks both.
 * Logout and a failed relogin clear the profile and the Reloginer.
 */
using System;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Profile
{
    /// <summary>
    /// Signs the user in and out. The last signed-in user (with the password when the user asked to keep it) stays in the
    /// local cache; on start that user is signed in again by itself. While signed in, a Reloginer signs in again each time
    /// the connection comes back.
    /// </summary>
    public class Authentication : IAuthentication
    {
        /// <summary>
        /// password is null when the user did not ask to keep it; the constructor resumes a session
        /// only when it is non-empty.
        /// </summary>
        [Serializable]
        public class LastLoggedUser
        {
            public UserInfo user;
            public TeamInfo team;
            public string password;
        }

        internal readonly Profile profile;
        internal readonly IServerConnector serverConnector;
        private readonly IData data;
        private readonly ILocalCache localCache;

        private readonly StatefulEventInt<bool> loginInProgress = StatefulEventInt.Create(false);
        private Reloginer reloginer;
        private bool loginLocked;
        private bool loginCancelled;
        /// <summary>
        /// Incremented by each SignIn. Callbacks compare the value they captured, so those of an
        /// older attempt reject instead of applying their result.
        /// </summary>
        private int loginAttempt;

        public event Action<Exception> OnAutoLoginFailed = ex => { };

        public IStatefulEvent<bool> LoginInProgress => loginInProgress;

        public Authentication(Profile profile, IServerConnector serverConnector, IData data, ILocalCache localCache)
        {
            this.profile = profile;
            this.serverConnector = serverConnector;
            this.data = data;
            this.localCache = localCache;

            // The offline reloginer does not act here; it runs once the connection reaches
            // DatabaseSelected.
            if (localCache.Typed.TryLoad(out LastLoggedUser lastUser) && !string.IsNullOrEmpty(lastUser.password))
            {
                profile.SetUser(lastUser.user, lastUser.team);
                reloginer = new ReloginerOffline(this, lastUser.user.eMail, lastUser.password);
            }

            serverConnector.State.OnValueChanged += OnConnectionStateChanged;
            // Applies the current state once, so a connection that is already established does not
            // have to wait for its next change.
            OnConnectionStateChanged(serverConnector.State.Value);
        }

        public void SetLoginLock(bool locked)
        {
            loginLocked = locked;
            // Unlocking checks the state again, so a relogin that the lock held back runs now.
            if (!locked) OnConnectionStateChanged(serverConnector.State.Value);
        }

        public IPromise<UserInfoLight> GetLastLoggedUserInfo()
        {
            if (localCache.Typed.TryLoad(out LastLoggedUser lastUser))
                return Deferred<UserInfoLight>.Resolved(lastUser.user);
            return Deferred<UserInfoLight>.Rejected(new NotFoundException("no user signed in on this device yet"));
        }

        public string GetSavedPassword() => localCache.Typed.TryLoad(out LastLoggedUser lastUser) ? lastUser.password : null;

        public void ClearLastLoggedUser() => localCache.Typed.Delete<LastLoggedUser>();

        /// <summary>
        /// The password is cached only on request. Without it the cache entry holds no password,
        /// and the next start does not sign in by itself.
        /// </summary>
        public IPromise Login(string eMail, string password, bool savePasswordToCache)
        {
            return SignIn(() => serverConnector.API.Login(eMail, password),
                          result => new ReloginerOnline(this, eMail, result.token),
                          savePasswordToCache ? password : null);
        }

        public IPromise SpyLogin(string eMail, string password, string spyEMail)
        {
            return SignIn(() => serverConnector.API.AdminSpyLogin(eMail, password, spyEMail),
                          result => new ReloginerOnlineSpy(this, eMail, result.token, spyEMail),
                          null);
        }

        public IPromise CompleteResetPasswordLogin(string eMail, string newPassword, LoginResult loginResult)
        {
            // The login result is already known; it is wrapped in a resolved promise so that it
            // takes the same path as a server login.
            return SignIn(() => Deferred<LoginResult>.Resolved(loginResult),
                          result => new ReloginerOnline(this, eMail, result.token),
                          null);
        }

        /// <summary>
        /// Frees loginInProgress at once. The pending attempt rejects as cancelled when its server
        /// reply arrives, and it signs that server session out.
        /// </summary>
        public IPromise CancelLogin()
        {
            if (loginInProgress.Value)
            {
                loginCancelled = true;
                loginInProgress.Set(false);
            }
            return Deferred.Resolved();
        }

        /// <summary>
        /// Unless forgetUser is set, user and team stay cached without the password. The last user
        /// can still be shown, but the next start does not sign in by itself.
        /// </summary>
        public IPromise Logout(bool forgetUser)
        {
            reloginer = null;
            profile.SetNull();
            if (forgetUser)
                ClearLastLoggedUser();
            else if (localCache.Typed.TryLoad(out LastLoggedUser lastUser))
                localCache.Typed.Save(new LastLoggedUser { user = lastUser.user, team = lastUser.team });

            var result = Deferred.GetFromPool();
            // The server is only asked to log out when the connection state is New. The returned
            // promise resolves in every case, so Logout never fails for the caller.
            var logout = serverConnector.State.Value == ConnectionState.New ? serverConnector.API.Logout() : Deferred.Resolved();
            logout.Always(() => result.Resolve());
            return result;
        }

        internal void ReplaceReloginer(Reloginer newReloginer)
        {
            reloginer = newReloginer;
        }

        /// <summary>
        /// Leaves the local cache untouched.
        /// </summary>
        internal void HandleReloginFail(Exception ex)
        {
            reloginer = null;
            profile.SetNull();
            OnAutoLoginFailed(ex);
        }

        /// <summary>Signs in on the server, then loads the user and the team and makes them the current ones.</summary>
        private IPromise SignIn(Func<IPromise<LoginResult>> login, Func<LoginResult, Reloginer> reloginerFor, string passwordToSave)
        {
            // Both checks reject at once, without changing any state.
            if (loginLocked) return Deferred.Rejected(new InvalidOperationException("login is locked"));
            if (loginInProgress.Value) return Deferred.Rejected(new InvalidOperationException("login already in progress"));

            var result = Deferred.GetFromPool();
            // The flag is reset so that a cancelled earlier attempt does not stop this one. That
            // is why the attempt number, not the flag, tells the old attempt apart.
            loginCancelled = false;
            var attempt = ++loginAttempt;
            loginInProgress.Set(true);
            login().Done(loginResult =>
            {
                // Example: attempt 1 is cancelled and attempt 2 is started. When attempt 1's reply
                // arrives, 1 differs from 2, so attempt 1 logs out and rejects.
                if (loginCancelled || attempt != loginAttempt)
                {
                    serverConnector.API.Logout();
                    result.Reject(new OperationCanceledException("login cancelled"));
                    return;
                }
                LoadUserAndTeam(loginResult.userId, loginResult.teamId).Done(current =>
                {
                    if (attempt != loginAttempt)
                    {
                        result.Reject(new OperationCanceledException("login cancelled"));
                        return;
                    }
                    reloginer = reloginerFor(loginResult);
                    profile.SetUser(current.user, current.team);
                    // Stores passwordToSave as given, so a null overwrites any password cached
                    // before.
                    localCache.Typed.Save(new LastLoggedUser { user = current.user, team = current.team, password = passwordToSave });
                    loginInProgress.Set(false);
                    result.Resolve();
                }).Fail(ex =>
                {
                    // Only the current attempt clears the flag, so a stale failure does not end a
                    // newer attempt's in-progress state.
                    if (attempt == loginAttempt) loginInProgress.Set(false);
                    result.Reject(ex);
                });
            }).Fail(ex =>
            {
                if (attempt == loginAttempt) loginInProgress.Set(false);
                result.Reject(ex);
            });
            return result;
        }

        /// <summary>
        /// Sequential: the team is requested only after the user has loaded, and either failure
        /// rejects.
        /// </summary>
        private IPromise<(UserInfo user, TeamInfo team)> LoadUserAndTeam(Guid userId, Guid teamId)
        {
            var loaded = Deferred<(UserInfo user, TeamInfo team)>.GetFromPool();
            data.Users.Get(userId, true).Done(user =>
                data.Teams.Get(teamId, true).Done(team => loaded.Resolve((user, team))).Fail(ex => loaded.Reject(ex)))
                .Fail(ex => loaded.Reject(ex));
            return loaded;
        }

        /// <summary>Each time the server is reached again while a user is signed in, sign in again.</summary>
        private void OnConnectionStateChanged(ConnectionState state)
        {
            if (state != ConnectionState.DatabaseSelected || reloginer == null || loginLocked || loginInProgress.Value) return;

            // The flag is set before DoJob so that a further state change during the relogin does
            // not start a second one. It is cleared whatever the outcome, without waiting for the
            // user and team reload below.
            loginInProgress.Set(true);
            reloginer.DoJob().Done(() =>
            {
                // When no user is current after the relogin, nothing is reloaded.
                if (!profile.UserExists.Value) return;
                LoadUserAndTeam(profile.CurrentUserInfo.Value.id, profile.CurrentUserInfo.Value.teamId).Done(current =>
                {
                    profile.SetUser(current.user, current.team);
                    // Keeps the cached password as it was and refreshes only user and team.
                    // Without a cache entry, none is created.
                    if (localCache.Typed.TryLoad(out LastLoggedUser lastUser))
                        localCache.Typed.Save(new LastLoggedUser { user = current.user, team = current.team, password = lastUser.password });
                }).Fail(ex => Collector.LogException(ex));
            }).Always(() => loginInProgress.Set(false));
        }
    }
}
