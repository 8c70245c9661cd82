/*
 * The current session profile exposes the logged-in user, the team and the external-renderer flag
 * as stateful events. It also gives access to summary report, user documents and authentication,
 * and TryGetCurrents returns user and team in one call. IAuthentication covers login variants,
 * logout and saved credentials, with LoginInProgress and SetLoginLock around login.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IProfile {

		IStatefulEvent<bool> UserExists { get; }
		IStatefulEvent<UserInfo> CurrentUserInfo { get; }
		IStatefulEvent<TeamInfo> CurrentTeamInfo { get; }
		/// <summary>
		/// Uses the UnityTools stateful event type, unlike the IxvoNo.Common one used by the other
		/// properties.
		/// </summary>
		UnityTools.Runtime.StatefulEvent.IStatefulEvent<bool> ExternalRendererEnabled { get; }

		void Init (IData data, IServerConnector serverConnector, ILocalCache localCache, ClientConfig clientConfig);
		bool TryGetCurrents (out UserInfo currentUser, out TeamInfo currentTeam);
		bool CurrentUserIsTheOnlyMemberOfTeam { get; }
		IPromise<UnityEngine.Texture2D> GetCurrentTeamLogo ();

		ISummaryReport SummaryReport { get; }
		IUserDocuments UserDocuments { get; }
		IAuthentication Authentication { get; }

	}

	public interface IAuthentication {

		event Action<Exception> OnAutoLoginFailed;

		IStatefulEvent<bool> LoginInProgress { get; }

		void SetLoginLock (bool locked);
		IPromise<UserInfoLight> GetLastLoggedUserInfo ();
		string GetSavedPassword ();
		void ClearLastLoggedUser ();

		IPromise Login (string eMail, string password, bool savePasswordToCache);
		IPromise SpyLogin (string eMail, string password, string spyEMail);
		IPromise CompleteResetPasswordLogin (string eMail, string newPassword, LoginResult loginResult);
		IPromise CancelLogin ();
		IPromise Logout (bool forgetUser);

	}

}
