/*
 * Re-establishes a server session for a stored user. Reloginer.DoJob wraps a subclass's login
 * request. On success it logs, and if the profile no longer reports a user it sends a server
 * logout. On any failure other than a DisconnectException it logs and passes the error to
 * authentication.HandleReloginFail. ReloginerOffline logs in with email and password and, on
 * success, asks authentication to replace it with a ReloginerOnline that holds the returned token.
 * ReloginerOnline and ReloginerOnlineSpy relogin with a stored token, and the spy variant also
 * sends a spy email.
 */
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;

namespace IxvoNo.Profile
{
    public abstract class Reloginer
    {
        protected readonly Authentication authentication;

        protected Reloginer(Authentication authentication)
        {
            this.authentication = authentication;
        }

        public IPromise DoJob()
        {
            // Read before the request starts, so both log messages name the email held at that
            // moment.
            var prevUserEMail = authentication.profile.CurrentUserInfo.Value.eMail;
            
            // The same promise is returned, so callers' handlers run alongside these logging and
            // cleanup handlers.
            var p = DoJobInternal();
            p.Done(loginResult =>
            {
                Collector.LogInfo(this, $"auto-logged in as {prevUserEMail}");
                if (!authentication.profile.UserExists.Value) // if logout was invoked during relogin - do the logout on server
                {
                    Collector.LogInfo(this, "started logout due to cancel login care command received");
                    authentication.serverConnector.API.Logout();
                }
            });
            p.Fail(ex =>
            {
                if (!(ex is DisconnectException)) // if we are here because of disconnect - relogin will be invoked once again by ReconnectState
                {
                    Collector.LogError(this, $"can't authorize user {prevUserEMail} on server: {ex.Message}");
                    authentication.HandleReloginFail(ex);
                }
            });
            return p;
        }
        
        /// <summary>
        /// Subclasses supply only the server call; DoJob adds the shared success and failure
        /// handling.
        /// </summary>
        protected abstract IPromise<LoginResult> DoJobInternal();
    }

    public class ReloginerOffline : Reloginer
    {
        private readonly string eMail;
        private readonly string password;

        public ReloginerOffline(Authentication authentication, string eMail, string password) : base(authentication)
        {
            this.eMail = eMail;
            this.password = password;
        }

        protected override IPromise<LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.Login(eMail, password).Done(result =>
            {
                // After the first successful password login, later relogins go through the
                // token-based ReloginerOnline instead of resending the password.
                authentication.ReplaceReloginer(new ReloginerOnline(authentication, eMail, result.token));
            });
        }
    }

    public class ReloginerOnline : Reloginer
    {
        private readonly string eMail;
        private readonly string token;

        public ReloginerOnline(Authentication authentication, string eMail, string token) : base(authentication)
        {
            this.eMail = eMail;
            this.token = token;
        }

        protected override IPromise<LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.Relogin(eMail, token);
        }
    }

    public class ReloginerOnlineSpy : Reloginer
    {
	    private readonly string token;
        private readonly string eMail;
        private readonly string spyEMail;

        public ReloginerOnlineSpy(Authentication authentication, string eMail, string token, string spyEMail) : base(authentication)
        {
            this.eMail = eMail;
            this.token = token;
            this.spyEMail = spyEMail;
        }

        protected override IPromise<LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.AdminSpyRelogin(eMail, token, spyEMail);
        }
    }
}
