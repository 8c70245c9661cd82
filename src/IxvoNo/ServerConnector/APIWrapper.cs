/*
 * Implements IServerAPI by turning each call into a message object from API.Messages, handing it
 * to the shared ServerConnector through Send, and returning that message's own promise, so the
 * caller sees the result of that request. The class keeps no state other than the connector
 * reference, and every method except the external renderer ping builds exactly one message. The
 * login-style calls (Login, Relogin, both admin spy variants, ResetPasswordConfirm and
 * ExternalRendererLogin) also attach server.HandleSuccessLogin to the promise before returning it,
 * and Logout attaches server.HandleSuccessLogout. AddUser, EditUser and AddClientToTeam use a
 * boolean flag to choose between an admin message and a regular message.
 */
using System;
using IxvoNo.API.Messages;
using IxvoNo.API.Types;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using static IxvoNo.DTS.Inbox;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;

namespace IxvoNo.ServerConnector
{
	public class APIWrapper : IServerAPI
	{
		#region Constructor

		/// <summary>
		/// The connector through which every request in this class is sent. It is assigned only in
		/// the constructor and never checked for null, so a null connector surfaces as a
		/// NullReferenceException on the first API call rather than at construction.
		/// </summary>
		private ServerConnector server;

		public APIWrapper(ServerConnector server)
		{
			this.server = server;
		}

		#endregion

		/// <summary>
		/// Like almost every method below, the returned promise is the message's own Promise
		/// property, so its typed result (here a DTS.Image) depends entirely on how that message
		/// handles the server's reply.
		/// </summary>
		public IPromise<DTS.Image> GetImage(Guid imageId)
		{
			var message = new GET_IMAGE_BYTES(imageId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Uploads the image in a single message; the non-generic promise carries only the outcome,
		/// not a value.
		/// </summary>
		public IPromise PostImage(DTS.Image image)
		{
			var message = new POST_IMAGE_BYTES(image);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The path and file name go to the server as one string, unchanged.
		/// </summary>
		public IPromise<FileWrapper> GetFile(string filePathAndName)
		{
			var message = new GET_FILE(filePathAndName);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SendScreenshot(ScreenshotMail screenshotMail)
		{
			var message = new SEND_SCREENSHOT_SR(screenshotMail);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The mail and its parts list travel together in one SEND_SUMMARY_REPORT_SR_2 message, not
		/// as two requests.
		/// </summary>
		public IPromise SendSummaryReport(SummaryReportMail mail, SummaryReportPartsList partsList)
		{
			var message = new SEND_SUMMARY_REPORT_SR_2(mail, partsList);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SendSystemLog(SystemLogMail systemLogMail)
		{
			var message = new SEND_SYSTEM_LOG(systemLogMail);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<UsersList> GetUsers()
		{
			var message = new ADMIN_GET_USERS();
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The flag decides which message is sent: true sends ADMIN_ADD_USER and false sends
		/// REGISTER_NEW_USER. Both get the same creation kit, and the caller gets the promise of
		/// whichever message was actually sent.
		/// </summary>
		public IPromise AddUser(UserCreationKit userCreationKit, bool useAdminPrivileges)
		{
			if(useAdminPrivileges)
			{
				var adminMessage = new ADMIN_ADD_USER(userCreationKit);
				server.Send(adminMessage);
				return adminMessage.Promise;
			}
			else
			{
				var message = new REGISTER_NEW_USER(userCreationKit);
				server.Send(message);
				return message.Promise;
			}
		}
		/// <summary>
		/// Uses GET_USER_INFO and resolves to the reduced UserInfoLight, whereas GetUser below
		/// sends the admin message ADMIN_GET_USER for the full UserInfo.
		/// </summary>
		public IPromise<UserInfoLight> GetUserLight(Guid userId)
		{
			var message = new GET_USER_INFO(userId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<UserInfo> GetUser(Guid userId)
		{
			var message = new ADMIN_GET_USER(userId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise ResetPassword(ResetPasswordMail mail)
		{
			var message = new RESET_PASSWORD(mail);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Confirming a reset also logs the user in. HandleSuccessLogin is attached to the promise
		/// before it is returned, so the connector's handler is registered ahead of any callback
		/// the caller adds.
		/// </summary>
		public IPromise<LoginResult> ResetPasswordConfirm(string eMail, string code, string newPassword)
		{
			var message = new RESET_PASSWORD_CONFIRM(eMail, code, newPassword);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// Same switch as AddUser: true sends ADMIN_EDIT_USER and false sends SAVE_USER with the
		/// same editing kit.
		/// </summary>
		public IPromise EditUser(UserEditingKit user, bool useAdminPrivileges)
		{
			if(useAdminPrivileges)
			{
				var adminMessage = new ADMIN_EDIT_USER(user);
				server.Send(adminMessage);
				return adminMessage.Promise;
			}
			else
			{
				var message = new SAVE_USER(user);
				server.Send(message);
				return message.Promise;
			}
		}
		public IPromise SetUserAccessLevel(Guid userId, AccessLevel accessLevel)
		{
			var message = new ADMIN_SET_USER_ACCESS_LEVEL(userId, accessLevel);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetUserLock(Guid userId, bool isLocked)
		{
			var message = new ADMIN_LOCK_USER(userId, isLocked);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetUserAvatar(Guid userId, Guid avatarId)
		{
			var message = new ADMIN_SET_USER_LOGO(userId, avatarId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetUserPassword(Guid userId, string password)
		{
			var message = new ADMIN_SET_USER_PASSWORD(userId, password);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetUserLanguage(Guid userId, Language language)
		{
			var message = new SAVE_USER_LANGUAGE(userId, language);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteUser(Guid userId)
		{
			var message = new ADMIN_DELETE_USER(userId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// User metadata is read as a whole set of key/value pairs but is written and deleted one
		/// key at a time by the next two methods.
		/// </summary>
		public IPromise<KeyValuePairs> GetUserMetaDataAll(Guid userId)
		{
			var message = new GET_USER_META_DATA_ALL(userId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetUserMetaData(Guid userId, string key, string value)
		{
			var message = new SET_USER_META_DATA(userId, key, value);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteUserMetaData(Guid userId, string key)
		{
			var message = new DELETE_USER_META_DATA(userId, key);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// After sending, HandleSuccessLogin is attached so the connector can react to a successful
		/// login. The same promise is returned, so the caller's own Done callbacks see the same
		/// LoginResult.
		/// </summary>
		public IPromise<LoginResult> Login(string eMail, string password)
		{
			var message = new LOGIN(eMail, password);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// Like Login but passes the extra spyEMail through to ADMIN_SPY_LOGIN; the connector's
		/// login handling is attached the same way.
		/// </summary>
		public IPromise<LoginResult> AdminSpyLogin(string eMail, string password, string spyEMail)
		{
			var message = new ADMIN_SPY_LOGIN(eMail, password, spyEMail);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// Uses a token instead of a password and goes through the same HandleSuccessLogin path as
		/// Login.
		/// </summary>
		public IPromise<LoginResult> Relogin(string eMail, string token)
		{
			var message = new RELOGIN(eMail, token);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// Token-based counterpart of AdminSpyLogin, with the same login handler attached.
		/// </summary>
		public IPromise<LoginResult> AdminSpyRelogin(string eMail, string token, string spyEMail)
		{
			var message = new ADMIN_SPY_RELOGIN(eMail, token, spyEMail);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// The only method that attaches HandleSuccessLogout. It runs through Done, so it is
		/// attached only for a successful result.
		/// </summary>
		public IPromise Logout()
		{
			var message = new LOGOUT();
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogout);
			return message.Promise;
		}
		/// <summary>
		/// Private settings use GET_ALL_SETTINGS, SET_SETTING and DELETE_SETTING; the shared group
		/// starting at GetAllSharedSettings has the same shape but uses separate shared message
		/// types.
		/// </summary>
		public IPromise<KeyValuePairs> GetAllPrivateSettings()
		{
			var message = new GET_ALL_SETTINGS();
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetPrivateSetting(string key, string value)
		{
			var message = new SET_SETTING(key, value);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeletePrivateSetting(string key)
		{
			var message = new DELETE_SETTING(key);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<KeyValuePairs> GetAllSharedSettings()
		{
			var message = new GET_ALL_SHARED_SETTINGS();
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetSharedSetting(string key, string value)
		{
			var message = new SET_SHARED_SETTING(key, value);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteSharedSetting(string key)
		{
			var message = new DELETE_SHARED_SETTING(key);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<CategoriesList> GetCategoriesGlobal()
		{
			var message = new GET_CATEGORIES_GLOBAL();
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The type is written with its API.Messages qualifier, which fixes which
		/// GET_CATEGORIES_TEAM is built here.
		/// </summary>
		public IPromise<CategoriesList> GetCategoriesTeam(Guid teamId)
		{
			var message = new API.Messages.GET_CATEGORIES_TEAM(teamId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise AddCategoryGlobal(CategoriesList.CategoryInfo category)
		{
			var message = new ADD_CATEGORY_GLOBAL(category);
			server.Send(message);
			return message.Promise;
		}
		public IPromise AddCategoryTeam(Guid teamId, CategoriesList.CategoryInfo category)
		{
			var message = new ADD_CATEGORY_TEAM(teamId, category);
			server.Send(message);
			return message.Promise;
		}
		public IPromise EditCategory(CategoriesList.CategoryInfo category)
		{
			var message = new EDIT_CATEGORY(category);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteCategory(Guid categoryId)
		{
			var message = new DELETE_CATEGORY(categoryId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Returns pack ids as plain strings; those ids are what GetTranslations, SetTranslation
		/// and DeleteTranslation expect as languagePackId.
		/// </summary>
		public IPromise<string[]> GetLanguagePacks()
		{
			var message = new GET_LANGUAGE_PACKS();
			server.Send(message);
			return message.Promise;
		}

		public IPromise<KeyValuePairs> GetTranslations(string languagePackId)
		{
			var message = new GET_TRANSLATIONS(languagePackId);
			server.Send(message);
			return message.Promise;
		}

		public IPromise SetTranslation(string languagePackId, string key, string value)
		{
			var message = new SET_TRANSLATION(languagePackId, key, value);
			server.Send(message);
			return message.Promise;
		}

		public IPromise DeleteTranslation(string languagePackId, string key)
		{
			var message = new DELETE_TRANSLATION(languagePackId, key);
			server.Send(message);
			return message.Promise;
		}

		/// <summary>
		/// Returns only message ids; each message body must be fetched separately with GetMessage.
		/// </summary>
		public IPromise<Guid[]> GetMessagesList()
		{
			var message = new GET_MESSAGES_LIST();
			server.Send(message);
			return message.Promise;
		}
		public IPromise<Message> GetMessage(Guid messageId)
		{
			var message = new GET_MESSAGE(messageId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The caller supplies the message id along with the recipients and text.
		/// </summary>
		public IPromise SendMessage(Guid messageId, Guid[] recipients, string text)
		{
			var message = new SEND_MESSAGE(messageId, recipients, text);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteMessage(Guid messageId)
		{
			var message = new DELETE_MESSAGE(messageId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<ProductsList> GetProducts()
		{
			var message = new GET_PRODUCTS();
			server.Send(message);
			return message.Promise;
		}
		public IPromise AddProduct(ProductsList.ProductInfo product)
		{
			var message = new ADD_PRODUCT(product);
			server.Send(message);
			return message.Promise;
		}
		public IPromise EditProduct(ProductsList.ProductInfo product)
		{
			var message = new EDIT_PRODUCT(product);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteProduct(Guid productId)
		{
			var message = new DELETE_PRODUCT(productId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<TeamsList> GetTeams()
		{
			var message = new GET_ALL_TEAMS();
			server.Send(message);
			return message.Promise;
		}
		public IPromise<TeamInfo> GetTeam(Guid teamId)
		{
			var message = new GET_TEAM_BY_ID_SR(teamId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise AddTeam(TeamCreationKit teamCreationKit)
		{
			var message = new ADD_TEAM_SR(teamCreationKit);
			server.Send(message);
			return message.Promise;
		}
		public IPromise EditTeam(TeamEditingKit teamEditingKit)
		{
			var message = new SAVE_TEAM_SR(teamEditingKit);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteTeam(Guid teamId)
		{
			var message = new DELETE_TEAM(teamId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The method takes (teamId, userId), but ADMIN_SET_USER_TEAM is built with (userId,
		/// teamId). Keep this swap in mind when changing either signature.
		/// </summary>
		public IPromise AddUserToTeam(Guid teamId, Guid userId)
		{
			var message = new ADMIN_SET_USER_TEAM(userId, teamId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Same argument swap as AddUserToTeam: the message receives userId first, then teamId.
		/// </summary>
		public IPromise RemoveUserFromTeam(Guid teamId, Guid userId)
		{
			var message = new ADMIN_REMOVE_USER_FROM_TEAM(userId, teamId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The flag chooses between ADMIN_SET_CLIENT_TEAM (true) and ADD_CLIENT_TO_TEAM (false).
		/// Both messages receive clientId before teamId, the reverse of this method's parameter
		/// order.
		/// </summary>
		public IPromise AddClientToTeam(Guid teamId, Guid clientId, bool useAdminPrivileges)
		{
			if(useAdminPrivileges)
			{
				var adminMessage = new API.Messages.ADMIN_SET_CLIENT_TEAM(clientId, teamId);
				server.Send(adminMessage);
				return adminMessage.Promise;
			}
			else
			{
				var message = new API.Messages.ADD_CLIENT_TO_TEAM(clientId, teamId);
				server.Send(message);
				return message.Promise;
			}
		}
		public IPromise<KeyValuePairs> GetTeamMetaDataAll(Guid teamId)
		{
			var message = new GET_TEAM_META_DATA_ALL(teamId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise SetTeamMetaData(Guid teamId, string key, string value)
		{
			var message = new SET_TEAM_META_DATA(teamId, key, value);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteTeamMetaData(Guid teamId, string key)
		{
			var message = new DELETE_TEAM_META_DATA(teamId, key);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Built from GET_CLIENT_2, and resolves to a DTS.ClientInfo.
		/// </summary>
		public IPromise<DTS.ClientInfo> GetClient(Guid clientId)
		{
			var message = new API.Messages.GET_CLIENT_2(clientId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// This method and GetTeamDocuments send the same GET_MY_DOCUMENTS message and differ only
		/// in its boolean argument: false here, true there.
		/// </summary>
		public IPromise<System.Collections.Generic.List<DTS.ClientInfo.Document>> GetMyDocuments()
		{
			var message = new GET_MY_DOCUMENTS(false);
			server.Send(message);
			return message.Promise;
		}
		public IPromise<System.Collections.Generic.List<DTS.ClientInfo.Document>> GetTeamDocuments()
		{
			var message = new GET_MY_DOCUMENTS(true);
			server.Send(message);
			return message.Promise;
		}
		public IPromise AddClient(ClientCreationKit clientCreationKit)
		{
			var message = new API.Messages.REGISTER_NEW_CLIENT(clientCreationKit);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Resolves to DTS.DocumentInfo_OLD, not to the DocumentRevisionInfo type used by the
		/// revision methods below.
		/// </summary>
		public IPromise<DTS.DocumentInfo_OLD> GetDocument(Guid documentId)
		{
			var message = new GET_DOCUMENT_2(documentId);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The caller provides the new document's id together with the owning client's id.
		/// </summary>
		public IPromise AddDocument(Guid clientId, Guid documentId)
		{
			var message = new CREATE_NEW_DOCUMENT(clientId, documentId);
			server.Send(message);
			return message.Promise;
		}
		public IPromise DeleteDocument(Guid documentId)
		{
			var message = new DELETE_DOCUMENT(documentId);
			server.Send(message);
			return message.Promise;
		}

		public IPromise<DTS.DocumentRevisionInfo> GetDocumentRevision(Guid revisionId)
		{
			var message = new GET_DOCUMENT_REVISION(revisionId);
			server.Send(message);
			return message.Promise;
		}

		/// <summary>
		/// Saving a revision goes through POST_DOCUMENT_BYTES, with the document id and the
		/// revision info in one message.
		/// </summary>
		public IPromise SaveDocumentRevision(Guid documentId, DTS.DocumentRevisionInfo revisionInfo)
		{
			var message = new POST_DOCUMENT_BYTES(documentId, revisionInfo);
			server.Send(message);
			return message.Promise;
		}

		/// <summary>
		/// The returned promise is non-generic, yet HandleSuccessLogin is still attached, so a
		/// renderer login goes through the same success path as a user login.
		/// </summary>
		public IPromise ExternalRendererLogin(string rendererId)
		{
			var message = new EXTERNAL_RENDERER_LOGIN(rendererId);
			server.Send(message);
			message.Promise.Done(server.HandleSuccessLogin);
			return message.Promise;
		}
		/// <summary>
		/// Asks the server for a render job; the promise resolves to the ExternalRendererJobRequest
		/// describing it.
		/// </summary>
		public IPromise<DTS.ExternalRendererJobRequest> ExternalRendererJobRequest()
		{
			var message = new EXTERNAL_RENDERER_JOB_REQUEST();
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// Reports a job's outcome: the job id, whether the file existed, and the rendered image,
		/// all in one message.
		/// </summary>
		public IPromise ExternalRendererJobResponse(Guid jobId, bool fileExists, DTS.Image image)
		{
			var message = new EXTERNAL_RENDERER_JOB_RESPONSE(jobId, fileExists, image);
			server.Send(message);
			return message.Promise;
		}
		/// <summary>
		/// The only method that builds no message here. It passes straight through to the connector
		/// and returns whatever promise the connector gives back.
		/// </summary>
		public IPromise ForceSendExternalRendererPing()
		{
			return server.ForceSendExternalRendererPing();
		}
	}
}
