/*
 * Declares the client's asynchronous server calls. Each method returns an IPromise: a typed one
 * when the call yields data, such as an Image, UsersList or LoginResult, and an untyped one when
 * it only signals completion or failure. The methods are grouped by area: images and files,
 * outgoing mails, users and their metadata, login sessions, private and shared settings,
 * categories, translations, inbox messages, products, teams, clients, documents and revisions, and
 * external rendering. Entities are addressed by Guid. Settings, metadata and translations are
 * string key-value pairs, read back as KeyValuePairs.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces
{
    public interface IServerAPI
    {
        IPromise<Image> GetImage(Guid imageId);
        IPromise PostImage(Image image);
        IPromise<FileWrapper> GetFile(string filePathAndName);
        IPromise SendScreenshot(ScreenshotMail screenshotMail);
        IPromise SendSummaryReport(SummaryReportMail mail, SummaryReportPartsList partsList);
        IPromise SendSystemLog(SystemLogMail systemLogMail);
        IPromise<UsersList> GetUsers();
        /// <summary>
        /// useAdminPrivileges travels with the request, as it also does on EditUser and
        /// AddClientToTeam.
        /// </summary>
        IPromise AddUser(UserCreationKit userCreationKit, bool useAdminPrivileges);
        IPromise<UserInfoLight> GetUserLight(Guid userId);
        IPromise<UserInfo> GetUser(Guid userId);
        IPromise ResetPassword(ResetPasswordMail mail);
        IPromise<LoginResult> ResetPasswordConfirm(string eMail, string code, string newPassword);
        IPromise EditUser(UserEditingKit user, bool useAdminPrivileges);
        IPromise SetUserAccessLevel(Guid userId, AccessLevel accessLevel);
        IPromise SetUserLock(Guid userId, bool isLocked);
        IPromise SetUserAvatar(Guid userId, Guid avatarId);
        IPromise SetUserPassword(Guid userId, string password);
        IPromise SetUserLanguage(Guid userId, Language language);
        IPromise DeleteUser(Guid userId);
        IPromise<KeyValuePairs> GetUserMetaDataAll(Guid userId);
        IPromise SetUserMetaData(Guid userId, string key, string value);
        IPromise DeleteUserMetaData(Guid userId, string key);

        /// <summary>
        /// Login takes a password and Relogin takes a token, and both yield a LoginResult, as
        /// ResetPasswordConfirm also does.
        /// </summary>
        IPromise<LoginResult> Login(string eMail, string password);
        IPromise<LoginResult> Relogin(string eMail, string token);
        IPromise Logout();
        /// <summary>
        /// The spy variants take a second address, spyEMail, alongside the caller's own
        /// credentials.
        /// </summary>
        IPromise<LoginResult> AdminSpyLogin(string eMail, string password, string spyEMail);
        IPromise<LoginResult> AdminSpyRelogin(string eMail, string token, string spyEMail);

        IPromise<KeyValuePairs> GetAllPrivateSettings();
        IPromise SetPrivateSetting(string key, string value);
        IPromise DeletePrivateSetting(string key);

        IPromise<KeyValuePairs> GetAllSharedSettings();
        IPromise SetSharedSetting(string key, string value);
        IPromise DeleteSharedSetting(string key);

        /// <summary>
        /// Categories are read and added at two scopes, global or per team, but EditCategory and
        /// DeleteCategory take no scope and address a category by its CategoryInfo or its Guid.
        /// </summary>
        IPromise<CategoriesList> GetCategoriesGlobal();
        IPromise<CategoriesList> GetCategoriesTeam(Guid teamId);

        IPromise AddCategoryGlobal(CategoriesList.CategoryInfo category);
        IPromise AddCategoryTeam(Guid teamId, CategoriesList.CategoryInfo category);

        IPromise EditCategory(CategoriesList.CategoryInfo category);

        IPromise DeleteCategory(Guid categoryId);

        IPromise<string[]> GetLanguagePacks();
        IPromise<KeyValuePairs> GetTranslations(string languagePackId);
        IPromise SetTranslation(string languagePackId, string key, string value);
        IPromise DeleteTranslation(string languagePackId, string key);

        /// <summary>
        /// The inbox is read in two steps: GetMessagesList yields only Guids, and each message is
        /// then fetched with GetMessage.
        /// </summary>
        IPromise<Guid[]> GetMessagesList();
        IPromise<DTS.Inbox.Message> GetMessage(Guid messageId);
        IPromise SendMessage(Guid messageId, Guid[] recipients, string text);
        IPromise DeleteMessage(Guid messageId);

        IPromise<ProductsList> GetProducts();
        IPromise AddProduct(ProductsList.ProductInfo product);
        IPromise EditProduct(ProductsList.ProductInfo product);
        IPromise DeleteProduct(Guid productId);

        IPromise<TeamsList> GetTeams();
        IPromise<TeamInfo> GetTeam(Guid teamId);
        IPromise AddTeam(TeamCreationKit teamCreationKit);
        IPromise EditTeam(TeamEditingKit teamEditingKit);
        IPromise DeleteTeam(Guid teamId);
        IPromise AddUserToTeam(Guid teamId, Guid userId);
        IPromise RemoveUserFromTeam(Guid teamId, Guid userId);
        IPromise AddClientToTeam(Guid teamId, Guid clientId, bool useAdminPrivileges);
        IPromise<KeyValuePairs> GetTeamMetaDataAll(Guid teamId);
        IPromise SetTeamMetaData(Guid teamId, string key, string value);
        IPromise DeleteTeamMetaData(Guid teamId, string key);

        IPromise<ClientInfo> GetClient(Guid clientId);
        IPromise AddClient(ClientCreationKit clientCreationKit);

        /// <summary>
        /// The document listings return ClientInfo.Document entries, while GetDocument returns the
        /// separate DocumentInfo_OLD type.
        /// </summary>
        IPromise<System.Collections.Generic.List<ClientInfo.Document>> GetMyDocuments();
        IPromise<System.Collections.Generic.List<ClientInfo.Document>> GetTeamDocuments();

        IPromise<DocumentInfo_OLD> GetDocument(Guid documentId);
        /// <summary>
        /// AddDocument needs both the owning client's Guid and the document's Guid.
        /// </summary>
        IPromise AddDocument(Guid clientId, Guid documentId);
        IPromise DeleteDocument(Guid documentId);

        IPromise<DocumentRevisionInfo> GetDocumentRevision(Guid revisionId);
        /// <summary>
        /// A revision is tied to its document only by the documentId argument.
        /// </summary>
        IPromise SaveDocumentRevision(Guid documentId, DocumentRevisionInfo revisionInfo);

        /// <summary>
        /// External-rendering calls: ExternalRendererLogin takes a renderer id, and
        /// ExternalRendererJobResponse answers for a job by its Guid with a fileExists flag and an
        /// Image.
        /// </summary>
        IPromise ExternalRendererLogin(string rendererId);
        IPromise<ExternalRendererJobRequest> ExternalRendererJobRequest();
        IPromise ExternalRendererJobResponse(Guid jobId, bool fileExists, Image image);
        IPromise ForceSendExternalRendererPing();
    }
}
