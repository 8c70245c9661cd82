/*
 * Caches client records per client id in memory and on disk, filling them from the server and
 * keeping each cached client's document list in step with document changes. Get prefers memory,
 * then the server, then disk when offline. Add stores a record built from the creation kit once
 * the server accepts it. The internal Handle methods edit only the local cache and never call the
 * server.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Clients : IClients
    {
        private readonly Data data;

        private readonly ISmartCacheMulti<ClientInfo> clientsCache;

        public Clients(Data data, ILocalCache localCache)
        {
            this.data = data;

            clientsCache = localCache.CreateSmartCacheMultiJson<ClientInfo>("client-{0}.json");
        }

        /// <summary>
        /// Checks memory only and never touches disk or the server, so a client cached only on disk
        /// reports false.
        /// </summary>
        public bool TryGetCached(Guid clientId, out ClientInfo clientInfo)
        {
            return clientsCache.TryLoadFromMemory(clientId.ToString(), out clientInfo);
        }

        public IPromise<ClientInfo> Get(Guid clientId, bool forceUpdateFromServer)
        {
            // A forced update skips memory and also refuses the disk copy in the failure branch,
            // so the caller gets either fresh server data or the error.
            if (!forceUpdateFromServer && clientsCache.TryLoadFromMemory(clientId.ToString(), out var clientInfo))
            {
                return Deferred<ClientInfo>.Resolved(clientInfo);
            }

            var resultPromise = Deferred<ClientInfo>.GetFromPool();

            data.ServerAPI.GetClient(clientId)
                .Done(clientInfo =>
                {
                    clientsCache.Save(clientId.ToString(), clientInfo);

                    resultPromise.Resolve(clientInfo);
                })
                .Fail(ex =>
                {
                    if (!forceUpdateFromServer
                        && ex is DisconnectException
                        && clientsCache.TryLoadFromDisk(clientId.ToString(), out clientInfo))
                    {
                        resultPromise.Resolve(clientInfo);
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }

        public IPromise Add(ClientCreationKit client)
        {
            IPromise promise = data.ServerAPI.AddClient(client);

            promise.Done(() =>
            {
                ClientInfo clientInfo = new ClientInfo(client);
                clientsCache.Save(client.id.ToString(), clientInfo);
            });

            return promise;
        }

        /// <summary>
        /// The time is taken in Unix seconds and cast to uint before the edit. The new entry is
        /// appended even if an entry with the same document id already exists.
        /// </summary>
        internal void HandleDocumentCreation(Common.Serialization.GuidSerializable clientId, Common.Serialization.GuidSerializable documentId)
        {
            uint creationTime = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            clientsCache.Edit(clientId.ToString(), client =>
            {
                client.documents.Add(new ClientInfo.Document(documentId, creationTime));
                return client;
            });
        }

        /// <summary>
        /// Keeps the original creation time: an entry created at 1000 and updated at 2000 becomes
        /// Document(id, 1000, 2000, name). Without a prior entry, both times are the current time.
        /// The old entry is removed and the new one appended, so the updated document moves to the
        /// end of the list.
        /// </summary>
        internal void HandleDocumentUpdate(Common.Serialization.GuidSerializable clientId, Common.Serialization.GuidSerializable documentId, DocumentRevisionInfo revisionInfo)
        {
            uint lastModifiedDate = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            uint createdDate = lastModifiedDate;

            clientsCache.Edit(clientId.ToString(), client =>
            {
                int index = client.documents.FindIndex(x => x.id == documentId);
                if (index >= 0)
                {
                    createdDate = client.documents[index].createdDate;
                    client.documents.RemoveAt(index);
                }
                client.documents.Add(new ClientInfo.Document(documentId, createdDate, lastModifiedDate, revisionInfo.data.name));
                return client;
            });
        }

        internal void HandleDocumentDeletion(Common.Serialization.GuidSerializable clientId, Common.Serialization.GuidSerializable documentId)
        {
            clientsCache.Edit(clientId.ToString(), client =>
            {
                // Removes every entry with the id, including any duplicates appended by
                // HandleDocumentCreation.
                client.documents.RemoveAll(x => x.id == documentId);
                return client;
            });
        }
    }
}
