/*
 * Serves the signed-in user's document list through a cached lastList, which every server fetch
 * refreshes and which is dropped when the user signs out. The client for new documents comes from
 * the current team; when the team has none, one is created and attached to the team in two chained
 * server calls. The last opened document of each user lives in the local cache as two parallel
 * lists of user ids and document ids.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Profile
{
    /// <summary>
    /// The signed-in user's documents: the lists of the user's own and of the team's documents, the client that new
    /// documents belong to (the team's first client, registered when the team has none), and the last opened document.
    /// </summary>
    public class Documents : IUserDocuments
    {
        /// <summary>
        /// Entry i of userIds pairs with entry i of documentIds. SetLastOpenedDocument keeps one
        /// entry per user and keeps the two lists the same length.
        /// </summary>
        [Serializable]
        public class LastOpenedDocuments
        {
            public List<GuidSerializable> userIds = new List<GuidSerializable>();
            public List<GuidSerializable> documentIds = new List<GuidSerializable>();
        }

        private readonly Profile profile;
        private readonly IData data;
        private readonly ILocalCache localCache;
        private readonly StatefulEventInt<bool> documentLock = StatefulEventInt.Create(false);
        /// <summary>
        /// Null means no list has been fetched; TryGetCached then returns false.
        /// </summary>
        private List<ClientInfo.Document> lastList;

        public IStatefulEvent<bool> DocumentLock => documentLock;

        public Documents(Profile profile, IData data, ILocalCache localCache)
        {
            this.profile = profile;
            this.data = data;
            this.localCache = localCache;
            // Clearing the list on sign-out keeps the next user from seeing the previous user's
            // documents.
            profile.UserExists.OnValueChanged += exists => { if (!exists) lastList = null; };
        }

        public IPromise<GuidSerializable> GetClientIdForNewDocuments()
        {
            if (!profile.TryGetCurrents(out var user, out var team))
                return Deferred<GuidSerializable>.Rejected(new InvalidOperationException("no user is signed in"));
            // The team's first client is used; only a team without clients gets a new one.
            if (team.clientIds != null && team.clientIds.Count > 0)
                return Deferred<GuidSerializable>.Resolved(team.clientIds[0]);

            var result = Deferred<GuidSerializable>.GetFromPool();
            // The new client is named after the team, with the user as its contact. It is attached
            // to the team only after it has been added, and either failure rejects.
            var client = new ClientCreationKit { id = Guid.NewGuid(), name = team.name, contactName = user.displayName, contactInfo = user.eMail };
            data.Clients.Add(client)
                .Then(() => data.Teams.AddClient(team.id, client.id, false))
                .Done(() => result.Resolve(client.id))
                .Fail(ex => result.Reject(ex));
            return result;
        }

        public bool TryGetCached(out List<ClientInfo.Document> documents)
        {
            documents = lastList;
            return lastList != null;
        }

        /// <summary>
        /// Linear search. Returns false when no list is cached or the id is not in it.
        /// </summary>
        public bool TryGetCached(Guid documentId, out ClientInfo.Document document)
        {
            if (lastList != null)
                foreach (var item in lastList)
                    if (item.id == documentId)
                    {
                        document = item;
                        return true;
                    }
            document = default;
            return false;
        }

        /// <summary>The documents the user sees: the team's when the team shows its documents, else the user's own.</summary>
        public IPromise<List<ClientInfo.Document>> GetAll(bool forceRequestToServer)
        {
            // The cached list is returned whether GetAllMine or GetAllTeam filled it.
            if (!forceRequestToServer && lastList != null)
                return Deferred<List<ClientInfo.Document>>.Resolved(lastList);
            return profile.CurrentTeamInfo.Value.showDocuments ? GetAllTeam() : GetAllMine();
        }

        public IPromise<List<ClientInfo.Document>> GetAllMine() => Remember(data.Documents.GetMine());

        public IPromise<List<ClientInfo.Document>> GetAllTeam() => Remember(data.Documents.GetTeamScoped());

        [Obsolete]
        public void SetDocumentLock(bool documentLockState) => documentLock.Set(documentLockState);

        public IPromise<DocumentInfo_OLD> GetLastOpenedDocument()
        {
            // Rejects with NotFoundException when the current user has no entry yet.
            var userIndex = LoadLastOpened().userIds.IndexOf(profile.CurrentUserInfo.Value.id);
            if (userIndex < 0)
                return Deferred<DocumentInfo_OLD>.Rejected(new NotFoundException("no document was opened yet"));
            return data.Documents.Get(LoadLastOpened().documentIds[userIndex], false);
        }

        public void SetLastOpenedDocument(DocumentInfo_OLD documentInfo)
        {
            var lastOpened = LoadLastOpened();
            var userIndex = lastOpened.userIds.IndexOf(profile.CurrentUserInfo.Value.id);
            // Example: with userIds [A,B] and documentIds [x,y], user B opening document z gives
            // documentIds [x,z]. A new user C is appended to both lists.
            if (userIndex < 0)
            {
                lastOpened.userIds.Add(profile.CurrentUserInfo.Value.id);
                lastOpened.documentIds.Add(documentInfo.id);
            }
            else
                lastOpened.documentIds[userIndex] = documentInfo.id;
            localCache.Typed.Save(lastOpened);
        }

        private LastOpenedDocuments LoadLastOpened() =>
            localCache.Typed.TryLoad(out LastOpenedDocuments lastOpened) ? lastOpened : new LastOpenedDocuments();

        /// <summary>
        /// Only success updates lastList; a failed request keeps the previous list. The caller gets
        /// the same promise back.
        /// </summary>
        private IPromise<List<ClientInfo.Document>> Remember(IPromise<List<ClientInfo.Document>> request) =>
            request.Done(list => lastList = list);
    }
}
