/*
 * Gives access to the user's documents as ClientInfo.Document entries, either from cache through
 * TryGetCached or through promises. It exposes a stateful document-lock flag whose setter is
 * marked Obsolete, and it tracks the last opened document as a DocumentInfo_OLD.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IUserDocuments
    {
        IStatefulEvent<bool> DocumentLock { get; }

        IPromise<GuidSerializable> GetClientIdForNewDocuments();

        bool TryGetCached(out List<ClientInfo.Document> documents);
        bool TryGetCached(Guid documentId, out ClientInfo.Document document);
        /// <summary>
        /// GetAll requires the forceRequestToServer flag, while GetAllMine and GetAllTeam take
        /// none.
        /// </summary>
        IPromise<List<ClientInfo.Document>> GetAll(bool forceRequestToServer);
        IPromise<List<ClientInfo.Document>> GetAllMine();
        IPromise<List<ClientInfo.Document>> GetAllTeam();

        [Obsolete]void SetDocumentLock(bool documentLockState);

        IPromise<DocumentInfo_OLD> GetLastOpenedDocument();
        void SetLastOpenedDocument(DocumentInfo_OLD documentInfo);
    }
}
