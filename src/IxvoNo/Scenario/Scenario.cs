/*
 * Acts as a Unity component that connects UI windows to the data layer, user profile, server
 * connector and legacy core behind the IScenario interface. Init stores the windows manager, and
 * Run subscribes to team, user and document create, change and delete notifications from
 * Root.Root.Data, re-raising each one as a Guid-keyed event declared at the end of the class.
 * Reads mostly come in pairs: TryGet...FromCache answers at once from cached data, and Get...
 * resolves a pooled promise after converting data-layer types to the interface's summary or detail
 * types. Commands either open forms through Core_old's UI root or the windows manager, or chain
 * promises for multi-step deletes and team moves. Failures are shown and logged through
 * HandleException.
 */
using String = System.String;
using Exception = System.Exception;
using StackTrace = System.Diagnostics.StackTrace;
using System.Collections.Generic;
using Object = System.Object;
using UnityTools.Runtime.Promises;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using IxvoNo.Common;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Modules;
using IxvoNo.Root;
using static IxvoNo.uGUIForms.Base;

namespace IxvoNo.Scenario
{
	/// <summary>
	/// Because this is a MonoBehaviour, it lives on a GameObject. Callers reach it through the
	/// IScenario returned by Init.
	/// </summary>
	public class Scenario : MonoBehaviour, IScenario
	{
		/// <summary>
		/// This stays null until Init runs. Every Show... call and DragAndDropManager dereference
		/// it, so Init must come before any of them.
		/// </summary>
		private IWindowsManager windowsManager;

		/// <summary>
		/// Returning this lets a caller store the component as IScenario in the same expression
		/// that configures it.
		/// </summary>
		public IScenario Init(IWindowsManager windowsManager)
		{
			this.windowsManager = windowsManager;
			return this;
		}

		/// <summary>
		/// The handlers are anonymous lambdas and are not stored, so nothing here detaches them. A
		/// second call to Run adds another set, and each local event then fires once per call.
		/// </summary>
		public void Run()
		{
			// Create and change notifications carry the full record, so its serializable id is
			// cast to Guid. Delete notifications carry only a GuidSerializable, which is passed
			// straight to the Guid event.
			Root.Root.Data.Teams.OnCreated += (TeamInfo team) => OnTeamCreated((Guid)team.id);
			Root.Root.Data.Teams.OnChanged += (TeamInfo team) => OnTeamUpdated((Guid)team.id);
			Root.Root.Data.Teams.OnDeleted += (GuidSerializable teamId) => OnTeamDeleted(teamId);

			Root.Root.Data.Users.OnCreated += (UserInfo user) => OnUserCreated((Guid) user.id);
			Root.Root.Data.Users.OnChanged += (UserInfo user) => OnUserUpdated((Guid) user.id);
			Root.Root.Data.Users.OnDeleted += (GuidSerializable userId) => OnUserDeleted(userId);

			Root.Root.Data.Documents.OnCreated += (DocumentInfo_OLD document) => OnDocumentCreated((Guid) document.id);
			Root.Root.Data.Documents.OnChanged += (DocumentInfo_OLD document) => OnDocumentUpdated((Guid) document.id);
			Root.Root.Data.Documents.OnDeleted += (GuidSerializable documentId) => OnDocumentDeleted(documentId);
		}

		// Drag and drop
		public IDragAndDropManager<DragAndDropIntention> DragAndDropManager => windowsManager.DragAndDropManager;

		// Document viewer mode
		public bool DocumentViewerMode => Core_old.GetConfiguration().DocViewerMode;

		// Brand logo
		public Sprite GetApplicationBrandLogo() => Root.Root.ClientConfig.brandLogoAsSprite;

		// Limit
		public int GetMaxElementsCountInCollectionWindow() => Root.Root.GlobalConfig.maxElementsCountInCollectionWindow;


		// Server connection

		public IStatefulEvent<ConnectionState> GetConnectionState() => Root.Root.ServerConnector.State;

		/// <summary>
		/// The renderer is available when the server connection reports it and enabled when the
		/// user profile turns it on. UI code can watch both stateful values separately.
		/// </summary>
		public IStatefulEvent<bool> ExternalRendererAvailable => Root.Root.ServerConnector.ExternalRendererAvailable;
		public IStatefulEvent<bool> ExternalRendererEnabled => Root.Root.Profile.ExternalRendererEnabled;

		/// <summary>
		/// This only starts a connection attempt. The result is seen through GetConnectionState.
		/// </summary>
		public void TryConnectToServer() => Root.Root.ServerConnector.TryConnect();
		 
		
		// Feature switching

		public bool IsFeatureAvailable(SwitchableFeature feature)
		{
			// Each feature is gated by comparing the current user's access level with a threshold
			// enum value. For example, Doc_Comments is granted to a user whose level compares
			// greater than or equal to Administrator.
			switch (feature)
			{
				case SwitchableFeature.Team_Experimental_Comments_Anchor:
					// This reads CurrentUserInfo.Value, so the profile must already hold the
					// current user before features are checked.
					return Root.Root.Profile.CurrentUserInfo.Value.accessLevel >= AccessLevel.ChiefAdministrator;
				case SwitchableFeature.Doc_Editing_Locations:
					return Root.Root.Profile.CurrentUserInfo.Value.accessLevel >= AccessLevel.ChiefAdministrator;
				case SwitchableFeature.Doc_Editing_Images:
					return Root.Root.Profile.CurrentUserInfo.Value.accessLevel >= AccessLevel.Administrator;
				case SwitchableFeature.Doc_Comments:
					return Root.Root.Profile.CurrentUserInfo.Value.accessLevel >= AccessLevel.Administrator;
				// Any feature not listed here is reported as unavailable.
				default:
					return false;
			}
		}


		// Context

		public Guid? OpenedDocumentId => stateController.CurrentDocument != null ? (Guid)stateController.CurrentDocument.Value.id : (Guid?)null;
		/// <summary>
		/// Both ids come from the profile's current stateful values, so they reflect the user and
		/// team loaded at the time of the call.
		/// </summary>
		public Guid CurrentUserId => Root.Root.Profile.CurrentUserInfo.Value.id;
		public Guid CurrentTeamId => Root.Root.Profile.CurrentTeamInfo.Value.id;

		// Localization

		public IStatefulEvent<String> GetLocalization(LocalizationKey key, params Object[] args) => Core_old.GetLocalization().GetLocalization(key, args);
		/// <summary>
		/// This overload takes a raw string key for text that has no LocalizationKey entry. Both
		/// overloads forward the format arguments unchanged.
		/// </summary>
		public IStatefulEvent<String> GetLocalization(String key, params Object[] args) => Core_old.GetLocalization().GetLocalization(key, args);

		// Images

		public IPromise<Texture2D> GetImage(Guid imageId)
		{
			// A pooled deferred is handed back at once. It is resolved with only the texture from
			// the loaded image, or rejected with the same exception the data layer reported.
			Deferred<Texture2D> result = Deferred<Texture2D>.GetFromPool();

			Root.Root.Data.Images.Get(imageId)
				.Done((image) => { result.Resolve(image.Texture); })
				.Fail((ex) => { result.Reject(ex); });

			return result;
		}


		// Teams

		public void CreateTeam() => Core_old.GetUIRoot().ShowCreateTeamForm();

		/// <summary>
		/// The assignment inside the condition keeps the cache result for the return value.
		/// </summary>
		public Boolean TryGetTeamsFromCache(out IEnumerable<TeamSummary> teams)
		{
			Boolean res;
			TeamsList data;
			// On a hit, ConvertAll builds a new list of summaries. On a miss, teams is null and
			// false is returned.
			if ((res = Root.Root.Data.Teams.TryGetCached(out data)) == true)
				teams = data.teams.ConvertAll<TeamSummary>(x => (TeamSummary) x);
			else
				teams = null;
			return res;
		}

		public Boolean TryGetTeamFromCache(Guid teamId, out TeamSummary teamSummary)
		{
			Boolean res;
			// The short team record converts to TeamSummary on assignment. On a miss the default
			// record is converted instead.
			teamSummary = (res = Root.Root.Data.Teams.TryGetCached(teamId, out TeamsList.TeamShortInfo team)) == true ? team : default(TeamsList.TeamShortInfo);
			return res;
		}

		public Boolean TryGetTeamFromCache(Guid teamId, out Team team)
		{
			Boolean res;
			// This overload reads the full TeamInfo cache entry rather than the short list entry,
			// so the two overloads can differ in what is cached.
			team = (res = Root.Root.Data.Teams.TryGetCached(teamId, out TeamInfo data)) == true ? data : default(TeamInfo);
			return res;
		}

		public IPromise<IEnumerable<TeamSummary>> GetTeams()
		{
			Deferred<IEnumerable<TeamSummary>> dataFromServerDeferred = Deferred<IEnumerable<TeamSummary>>.GetFromPool();

			// The server list is converted element by element into TeamSummary before the caller's
			// promise resolves.
			Root.Root.Data.Teams.GetList(true)
				.Done((teams) => { dataFromServerDeferred.Resolve(teams.teams.ConvertAll<TeamSummary>(x => (TeamSummary) x)); })
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		public IPromise<Team> GetTeam(Guid teamId)
		{
			Deferred<Team> dataFromServerDeferred = Deferred<Team>.GetFromPool();

			// The TeamInfo result converts to Team when it is passed to Resolve.
			Root.Root.Data.Teams.Get(teamId, true)
				.Done((team) => { dataFromServerDeferred.Resolve(team); })
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		public void OpenTeam(Guid teamId) => Core_old.GetUIRoot().ShowEditTeamForm(teamId);

		public void EditTeam(Guid teamId) => Core_old.GetUIRoot().ShowEditTeamSettingsForm(teamId);

		public void MergeTeams(Guid teamId1, Guid teamId2) => Core_old.GetUIRoot().ShowMergeTeamsForm(teamId1, teamId2);

		public void ShowTeamDeleteConfirmation(Guid teamId, LocalizationKey key) => windowsManager.ShowTeamDeleteConfirmation(teamId, key);

		/// <summary>
		/// ToNew adapts the data layer's promise to the IPromise type that the interface exposes.
		/// </summary>
		public IPromise DeleteTeam(Guid teamId) => Root.Root.Data.Teams.Delete(teamId).ToNew();


		// Users

		public void CreateGlobalUser() => Core_old.GetUIRoot().ShowCreateUserForm();

		public void CreateTeammateUser(Guid teamId) => Core_old.GetUIRoot().ShowCreateTeammateForm(teamId);

		/// <summary>
		/// This mirrors TryGetTeamsFromCache: users is null when no list is cached.
		/// </summary>
		public Boolean TryGetUsersFromCache(out IEnumerable<UserSummary> users)
		{
			Boolean res;
			UsersList data;
			if ((res = Root.Root.Data.Users.TryGetCached(out data)) == true)
				users = data.users.ConvertAll<UserSummary>(x => (UserSummary) x);
			else
				users = null;
			return res;
		}

		public Boolean TryGetUserFromCache(Guid userId, out UserSummary userSummary)
		{
			// Three caches are tried in order: the global user list, then the current team's
			// teammates, then any cached team. For example, a user missing from the user list but
			// listed in another team is found by the third lookup.
			if (Root.Root.Data.Users.TryGetCached(userId, out UsersList.UserShortInfo user))
			{
				userSummary = user;
				return true;
			}
			else
			if (Root.Root.Data.Teams.TryGetCached(CurrentTeamId, userId, out userSummary) == true)
				return true;
			else
				return Root.Root.Data.Teams.TryGetCached(userId, out userSummary);
		}

		public Boolean TryGetUserFromCache(Guid userId, out User user)
		{
			Boolean res;
			// Only the full UserInfo cache is consulted here, so a user known only from team
			// rosters returns false.
			user = (res = Root.Root.Data.Users.TryGetCached(userId, out UserInfo data)) == true ? data : default(UserInfo);
			return res;
		}

		public IPromise<IEnumerable<UserSummary>> GetUsers()
		{
			Deferred<IEnumerable<UserSummary>> dataFromServerDeferred = Deferred<IEnumerable<UserSummary>>.GetFromPool();

			Root.Root.Data.Users.GetList(true)
				.Done((users) => { dataFromServerDeferred.Resolve(users.users.ConvertAll<UserSummary>(x => (UserSummary) x)); })
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		public IPromise<User> GetUser(Guid userId)
		{
			Deferred<User> dataFromServerDeferred = Deferred<User>.GetFromPool();

			Root.Root.Data.Users.Get(userId, true)
				.Done((user) => { dataFromServerDeferred.Resolve(user); })
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		public IPromise<Boolean> GetUserIsMemberOfAutogeneratedTeamFlag(Guid userId)
		{
			if (TryGetUserFromCache(userId, out UserSummary cachedSummary) == true)
				return Deferred<Boolean>.Resolved(cachedSummary.isMemberOfAutogeneratedTeam);

			// Otherwise the flag is taken from the user's team. The user is fetched from cache or
			// server, then the team it belongs to, and the promise resolves with that team's
			// isAutoGenerated value. A failure at either step rejects it.
			Deferred<Boolean> result = Deferred<Boolean>.GetFromPool();

			(TryGetUserFromCache(userId, out User cachedUser) == true ? Deferred<User>.Resolved(cachedUser) : GetUser(userId))
				.Done((user) =>
				{
					(TryGetTeamFromCache(user.teamId, out Team cachedTeam) == true ? Deferred<Team>.Resolved(cachedTeam) : GetTeam(user.teamId))
						.Done((team) => { result.Resolve(team.isAutoGenerated); })
						.Fail((ex) => { result.Reject(ex); });
				})
				.Fail((ex) => { result.Reject(ex); });

			return result;
		}

		public void OpenUser(Guid userId) => Core_old.GetUIRoot().ShowEditUserForm(userId);

		public IPromise MoveUserToTeam(Guid userId, Guid targetTeamId)
		{
			// The teammate record is filled from the richest cached source, the full User first
			// and then the summary. If neither is cached, only userId is set.
			Boolean userInCache = TryGetUserFromCache(userId, out User user);
			TeamInfo.Teammate teammate = new TeamInfo.Teammate
			{
				userId = userId
			};
			if (userInCache == true)
			{
				teammate.name = user.displayName;
				teammate.eMail = user.eMail;
			}
			else
			if (TryGetUserFromCache(userId, out UserSummary userSummary) == true)
			{
				teammate.name = userSummary.displayName;
				teammate.eMail = userSummary.eMail;
			}
			// The previous team is known only when the full User was cached. Guid.Empty skips the
			// previous-team notification below.
			Guid previousTeamId = userInCache ? user.teamId : Guid.Empty;
			// Notifications run only after AddUser succeeds. The old team is refreshed only when
			// it differs from the target.
			return Root.Root.Data.Teams.AddUser(targetTeamId, teammate).ToNew().Done(() =>
			{
				try
				{
					// Update previous team data
					if (previousTeamId != Guid.Empty && previousTeamId != targetTeamId)
						OnTeamUpdated(previousTeamId);

					// Notify user update
					OnUserUpdated(userId);
				}
				catch (Exception ex)
				{
					// Exceptions thrown by event subscribers are caught here and shown through
					// HandleException.
					HandleException(ex);
				}
			});
		}

		public void ShowTeamPicker(Guid userId) => windowsManager.ShowTeamPicker(userId);

		public void ShowTeamPicker(Guid[] userIds) => windowsManager.ShowTeamPicker(userIds);

		public void ShowTeammates(Guid teamId) => windowsManager.ShowTeammates(teamId);

		public void ShowUserDeleteConfirmation(Guid userId, LocalizationKey key) => windowsManager.ShowUserDeleteConfirmation(userId, key);

		public IPromise DeleteUser(Guid userId)
		{
			// These accumulators start empty and are filled by the first two steps, which later
			// steps read after each Then has completed.
			TeamsList teamsList = new TeamsList();
			List<TeamInfo> teamInfoList = new List<TeamInfo>();
			// There are four sequential steps: load the team list, load every team's details in
			// parallel, remove the user from each team whose roster contains them, and finally
			// delete the user record.
			return 
				Deferred.Resolved()
					.Then(() => Root.Root.Data.Teams.GetList(false).ToNewTyped().Done((TeamsList _teamsList) => { teamsList = _teamsList; }))
					.Then(() =>
					{
						List<IPromise> tasks = new List<IPromise>();
						foreach (TeamsList.TeamShortInfo teamInfos in teamsList.teams)
						{
							// Each team's details are appended as its request completes, so
							// teamInfoList follows completion order rather than list order. The
							// next step does not depend on that order.
							tasks.Add(Root.Root.Data.Teams.Get(teamInfos.id, false).ToNewTyped().Done((TeamInfo teamInfo) => { teamInfoList.Add(teamInfo); }));
						}
						return Deferred.All(tasks);
					})
					.Then(() =>
					{
						List<IPromise> tasks = new List<IPromise>();
						foreach (TeamInfo teamInfo in teamInfoList)
						{
							foreach (TeamInfo.Teammate teammate in teamInfo.teammates)
							{
								if (teammate.userId == userId)
								{
									// A removal is queued for each roster entry that matches the
									// user. All removals must finish before the user itself is
									// deleted.
									tasks.Add(Root.Root.Data.Teams.RemoveUser(teamInfo.id, userId).ToNew());
								}
							}
						}
						return Deferred.All(tasks);
					})
					.Then(() => Root.Root.Data.Users.Delete(userId).ToNew());
		}


		// Documents

		public void CreateDocument(Boolean showOnlyMyDocuments) => Core_old.GetUIRoot().CreateDocument(showOnlyMyDocuments);

		/// <summary>
		/// Document summaries come from the profile's UserDocuments cache, unlike the Document
		/// overload, which reads Data.Documents.
		/// </summary>
		public Boolean TryGetDocumentsFromCache(out IEnumerable<DocumentSummary> documents)
		{
			Boolean res;
			List<ClientInfo.Document> data;
			if ((res = Root.Root.Profile.UserDocuments.TryGetCached(out data)) == true)
				documents = data.ConvertAll<DocumentSummary>(x => (DocumentSummary) x);
			else
				documents = null;
			return res;
		}

		public Boolean TryGetDocumentFromCache(Guid documentId, out DocumentSummary documentSummary)
		{
			Boolean res;
			documentSummary = (res = Root.Root.Profile.UserDocuments.TryGetCached(documentId, out ClientInfo.Document documentHeader)) == true ? documentHeader : default(ClientInfo.Document);
			return res;
		}

		public Boolean TryGetDocumentFromCache(Guid documentId, out Document document)
		{
			Boolean res;
			// The cached DocumentInfo_OLD converts to Document on assignment.
			document = (res = Root.Root.Data.Documents.TryGetCached(documentId, out DocumentInfo_OLD header)) == true ? header : default(DocumentInfo_OLD);
			return res;
		}

		public IPromise<IEnumerable<DocumentSummary>> GetDocuments()
		{
			Deferred<IEnumerable<DocumentSummary>> dataFromServerDeferred = Deferred<IEnumerable<DocumentSummary>>.GetFromPool();
			// This covers the team's documents, while GetMyDocuments uses GetAllMine for the
			// current user's own documents. Both convert each entry to DocumentSummary.
			Root.Root.Profile.UserDocuments.GetAllTeam()
					.Done((List<ClientInfo.Document> documents) => { dataFromServerDeferred.Resolve(documents.ConvertAll<DocumentSummary>(x => (DocumentSummary) x)); })
					.Fail((ex) => { dataFromServerDeferred.Reject(ex); });
			return dataFromServerDeferred;
		}

		public IPromise<IEnumerable<DocumentSummary>> GetMyDocuments()
		{
			Deferred<IEnumerable<DocumentSummary>> dataFromServerDeferred = Deferred<IEnumerable<DocumentSummary>>.GetFromPool();

			Root.Root.Profile.UserDocuments.GetAllMine()
					.Done((List<ClientInfo.Document> documents) => { dataFromServerDeferred.Resolve(documents.ConvertAll<DocumentSummary>(x => (DocumentSummary) x)); })
					.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		public IPromise<Document> GetDocument(Guid documentId)
		{
			Deferred<Document> dataFromServerDeferred = Deferred<Document>.GetFromPool();

			Root.Root.Data.Documents.Get(documentId, true)
				.Done((DocumentInfo_OLD document) => { dataFromServerDeferred.Resolve(document); })
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		/// <summary>
		/// The latest revision is the last id in revisionIds. For example, with ids [a, b, c],
		/// revision c is looked up. The method returns false when the document is not cached, when
		/// it has no revisions, or when that revision is not cached.
		/// </summary>
		public Boolean TryGetDocumentRevisionByDocumentIdFromCache(Guid documentId, out DocumentRevision documentRevision)
		{
			Boolean documentExistsInCache;
			if ((documentExistsInCache = Root.Root.Data.Documents.TryGetCached(documentId, out DocumentInfo_OLD documentOld)) == true)
			{
				Document document = documentOld;
				if (document.revisionIds.Count > 0)
				{
					Guid revisionId = document.revisionIds[document.revisionIds.Count - 1];
					Boolean revisionExistsInCache;
					documentRevision = (revisionExistsInCache = Root.Root.Data.Documents.TryGetCached(revisionId, out DocumentRevisionInfo revision)) == true ? revision : default(DocumentRevisionInfo);
					return revisionExistsInCache;
				}
				else
				{
					documentRevision = default(DocumentRevision);
					return false;
				}
			}
			else
			{
				documentRevision = default(DocumentRevision);
				return false;
			}
		}

		public IPromise<DocumentRevision> GetDocumentRevisionByDocumentId(Guid documentId)
		{
			Deferred<DocumentRevision> dataFromServerDeferred = Deferred<DocumentRevision>.GetFromPool();

			// This takes the same path as the cache version, but fetches the document and then its
			// last revision in turn.
			Root.Root.Data.Documents.Get(documentId, true)
				.Done((DocumentInfo_OLD documentOld) =>
				{
					Document document = documentOld;
					if (document.revisionIds.Count > 0)
					{
						Guid revisionId = document.revisionIds[document.revisionIds.Count - 1];
						Root.Root.Data.Documents.GetRevision(revisionId)
							.Done((revision) => { dataFromServerDeferred.Resolve(revision); })
							.Fail((ex) => { dataFromServerDeferred.Reject(ex); });
					}
					else
					{
						// A document with an empty revision list rejects with
						// FileNotFoundException instead of resolving with a default value.
						dataFromServerDeferred.Reject(new FileNotFoundException());
					}
				})
				.Fail((ex) => { dataFromServerDeferred.Reject(ex); });

			return dataFromServerDeferred;
		}

		/// <summary>
		/// Availability is returned as a stateful event, so callers can watch it change rather than
		/// read it once.
		/// </summary>
		public IStatefulEvent<DocumentAvailability> GetDocumentAvailability(Guid documentId) => Root.Root.Data.Documents.GetAvailability(documentId);

		public void OpenDocument(Guid documentId) => Core_old.GetUIRoot().OpenDocument(documentId);

		public void ShowDocumentDeleteConfirmation(Guid documentID, LocalizationKey key) => windowsManager.ShowDocumentDeleteConfirmation(documentID, key);

		public IPromise DeleteDocument(Guid documentId)
		{
			// Only clients listed in the current team's clientIds are loaded and searched. The
			// document is deleted once for each of those clients whose document list contains it.
			List<ClientInfo> clientInfoList = new List<ClientInfo>();
			return Deferred.Resolved()
				.Then(() =>
				{
					List<IPromise> tasks = new List<IPromise>();
					foreach (GuidSerializable clientId in Root.Root.Profile.CurrentTeamInfo.Value.clientIds)
					{
						tasks.Add(Root.Root.Data.Clients.Get(clientId, false).ToNewTyped().Done((ClientInfo clientInfo) => { clientInfoList.Add(clientInfo); }));
					}
					return Deferred.All(tasks);
				})
				.Then(() =>
				{
					List<IPromise> tasks = new List<IPromise>();
					foreach (ClientInfo clientInfo in clientInfoList)
					{
						foreach (ClientInfo.Document document in clientInfo.documents)
						{
							if (document.id == documentId)
							{
								tasks.Add(Root.Root.Data.Documents.Delete(clientInfo.id, documentId).ToNew());
							}
						}
					}
					return Deferred.All(tasks);
				});
		}

		public void ShowMainMenu() => Core_old.GetUIRoot().ShowMainMenu();


		// Exceptions handling

		public void HandleException(Exception exception)
		{
			// The popup is shown before the exception is logged. LogException below logs without
			// showing anything.
			Core_old.GetUIRoot().ShowErrorPopup(exception);
			Core_old.GetLogKeeper().LogException(typeof(Scenario), LocalizationKey.Scenario_HandleException_Exception, exception);
		}

		public void LogException(Exception exception) => Core_old.GetLogKeeper().LogException(typeof(Scenario), LocalizationKey.Scenario_HandleException_Exception, exception);

		/// <summary>
		/// The is test also matches any type derived from DisconnectException. Every other
		/// exception counts as a different failure.
		/// </summary>
		public Boolean IsConnectionLoss(Exception exception) => exception is DisconnectException;


		// Events

		public event Action<Guid> 
			OnTeamCreated = (teamId) => {},
			OnTeamUpdated = (teamId) => {},
			OnTeamDeleted = (teamId) => {},
			OnUserCreated = (userId) => {},
			OnUserUpdated = (userId) => {},
			OnUserDeleted = (userId) => {},
			OnDocumentCreated = (documentId) => {},
			OnDocumentUpdated = (documentId) => {},
			OnDocumentDeleted = (documentId) => {};
		
	}
	
}
