/*
 * Tracks the logged-in user and team as observable state, and exposes the authentication, document
 * and summary-report helpers built on that state. Init must run first. It stores the data source
 * and client config, subscribes to user and team change events, creates the three helpers with a
 * reference back to this object, and pushes the current team's renderer flag into
 * externalRendererEnabled. SetUser and SetNull, callable only inside the assembly, switch between
 * the logged-in and empty states. While a user exists, incoming changes that concern that user or
 * their team replace the held values. OnDestroy removes the data subscriptions.
 */
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;
using Image = IxvoNo.DTS.Image;

namespace IxvoNo.Profile
{
    public class Profile : MonoBehaviour, IProfile
    {
        /// <summary>
        /// Gates the rest of the state: while false, the user and team values hold freshly created
        /// empty instances and the change handlers ignore incoming updates.
        /// </summary>
        private StatefulEventInt<bool> userExists = StatefulEventInt.Create(false);
        private StatefulEventInt<IxvoNo.DTS.UserInfo> currentUserInfo = StatefulEventInt.CreateCustom(new IxvoNo.DTS.UserInfo(), IxvoNo.DTS.UserInfo.Equals);
        private StatefulEventInt<IxvoNo.DTS.TeamInfo> currentTeamInfo = StatefulEventInt.CreateCustom(new IxvoNo.DTS.TeamInfo(), IxvoNo.DTS.TeamInfo.Equals);
        
        private readonly UnityTools.Runtime.StatefulEvent.StatefulEventInt<bool> externalRendererEnabled = UnityTools.Runtime.StatefulEvent.StatefulEventInt.Create(false);

        public IStatefulEvent<bool> UserExists => userExists;
        public IStatefulEvent<IxvoNo.DTS.UserInfo> CurrentUserInfo => currentUserInfo;
        public IStatefulEvent<IxvoNo.DTS.TeamInfo> CurrentTeamInfo => currentTeamInfo;
        public UnityTools.Runtime.StatefulEvent.IStatefulEvent<bool> ExternalRendererEnabled => externalRendererEnabled;

        private Authentication authentication;
        private Documents documents;
        private SummaryReportWrapper summaryReportWrapper;

        private IData data;
        private IxvoNo.Configuration.ClientConfig clientConfig;

        public IAuthentication Authentication => authentication;
        public IUserDocuments UserDocuments => documents;
        public ISummaryReport SummaryReport => summaryReportWrapper;

        public void Init(IData data, IServerConnector serverConnector, ILocalCache localCache, IxvoNo.Configuration.ClientConfig clientConfig)
        {
            this.data = data;
            this.clientConfig = clientConfig;
            
            this.data.Teams.OnChanged += Teams_OnChanged;
            this.data.Users.OnChanged += Users_OnChanged;
            this.data.Users.OnDeleted += Users_OnDeleted;

            this.authentication = new Authentication(this, serverConnector, data, localCache);
            this.documents = new Documents(this, data, localCache);
            this.summaryReportWrapper = new SummaryReportWrapper(this, data);

            // Removing the handler before adding it keeps a single subscription even if Init is
            // called more than once.
            this.currentTeamInfo.OnValueChanged -= OnTeamInfoChanged;
            this.currentTeamInfo.OnValueChanged += OnTeamInfoChanged;
            // Called by hand so the renderer flag matches the team value already held at Init,
            // instead of waiting for a later change.
            OnTeamInfoChanged(currentTeamInfo.Value);
        }

        /// <returns>TRUE if user exists + fills currents. FALSE otherwise</returns>
        public bool TryGetCurrents(out DTS.UserInfo currentUser, out DTS.TeamInfo currentTeam)
        {
            // Without a user, both out values get new empty instances and the method returns
            // false.
            if (userExists.Value)
            {
                currentUser = currentUserInfo.Value;
                currentTeam = currentTeamInfo.Value;
                return true;
            }
            currentUser = new DTS.UserInfo();
            currentTeam = new DTS.TeamInfo();
            return false;
        }

		/// <summary>
		/// True only when a user is logged in, the team lists exactly one teammate, and that
		/// teammate's userId equals the current user's id; a team with two teammates gives false.
		/// </summary>
		public bool CurrentUserIsTheOnlyMemberOfTeam => userExists.Value && currentTeamInfo.Value.teammates.Count == 1 && currentTeamInfo.Value.teammates[0].userId == currentUserInfo.Value.id;

        public IPromise<Texture2D> GetCurrentTeamLogo()
        {
            // With no user there is no team logo to load, so the client config's brand logo comes
            // back as an already resolved promise.
            if (!userExists.Value)
                return Deferred<Texture2D>.Resolved(clientConfig.brandLogoTexture);
            var d = Deferred<Texture2D>.GetFromPool();
            // A failed image load also resolves, with the brand logo, so this promise is resolved
            // rather than rejected in either case.
            data.Images.Get(currentTeamInfo.Value.logoId).Done(image => d.Resolve(image.Texture)).Fail
            (ex =>
            {
                d.Resolve(clientConfig.brandLogoTexture);
            });
            return d;
        }

        private void OnTeamInfoChanged(TeamInfo newTeamInfo)
        {
            externalRendererEnabled.Set(ref newTeamInfo.externalRendererEnabled);
        }

        private void Users_OnDeleted(GuidSerializable userid)
        {
            // Only logs the event; userExists and the held user and team values stay as they were.
            if (userExists.Value && userid == currentUserInfo.Value.id)
            {
                LogHelper.Collector.LogError(this, "currently logged user just deleted... what to do?");
            }
        }
        private void Users_OnChanged(DTS.UserInfo userInfo)
        {
            if (userExists.Value && userInfo.id == currentUserInfo.Value.id)
            {
                currentUserInfo.Set(userInfo);
            }
        }

        private void Teams_OnChanged(DTS.TeamInfo teamInfo)
        {
            if (!userExists.Value)
                return;
            // A team update is adopted if it has the current team's id. Otherwise it is adopted if
            // its teammates include the current user, which lets the current team switch to a
            // different team.
            if (teamInfo.id == currentTeamInfo.Value.id)
            {
                currentTeamInfo.Set(teamInfo);
                return;
            }
            if(teamInfo.teammates != null && teamInfo.teammates.Exists(t=>t.userId == currentUserInfo.Value.id))
                currentTeamInfo.Set(teamInfo);
        }

        internal void SetUser(DTS.UserInfo userInfo, DTS.TeamInfo teamInfo)
        {
            // User and team are set before userExists turns true, so listeners of UserExists read
            // the new values.
            currentUserInfo.Set(userInfo);
            currentTeamInfo.Set(teamInfo);
           
            userExists.Set(true);
        }

        internal void SetNull()
        {
            // The flag is cleared first, so the change handlers stop matching before the values
            // are reset to empty instances.
            userExists.Set(false);
            currentUserInfo.Set(new DTS.UserInfo());
            currentTeamInfo.Set(new DTS.TeamInfo());
        }
        
        void OnDestroy()
        {
	        // data is still null if Init never ran, and then there is nothing to unsubscribe.
	        if (data != null)
	        {
		        data.Teams.OnChanged -= Teams_OnChanged;
		        data.Users.OnChanged -= Users_OnChanged;
		        data.Users.OnDeleted -= Users_OnDeleted;
	        }
        }
    }
}
