/*
 * IData gathers the per-domain data services behind one object. Its Init wires them to a server
 * connector, a local cache and a legacy products provider. IDocuments mixes synchronous cache
 * lookups with promise-based server calls and raises events on create, change and delete.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces {

	public interface IData {

		void Init (IServerConnector serverConnector, ILocalCache localCache, Legacy.IProductsProvider productsProvider);
		void ClearMemoryCache ();

		IClients Clients { get; }
		ICategories Categories { get; }
		IDocuments Documents { get; }
		IFiles Files { get; }
		IImages Images { get; }
		ILocalization Localization { get; }
		IMailSender MailSender { get; }
		IMessages Messages { get; }
		IProducts Products { get; }
		ISettings Settings { get; }
		ITeams Teams { get; }
		IUsers Users { get; }

	}

	public interface IDocuments {

		event Action<DocumentInfo_OLD> OnCreated;
		event Action<DocumentInfo_OLD> OnChanged;
		event Action<GuidSerializable> OnDeleted;
		
		bool TryGetCached (Guid documentId, out DocumentInfo_OLD documentInfo);
		/// <summary>
		/// Both TryGetCached overloads take a Guid, so only the type of the out argument picks
		/// between a document-id lookup and a revision-id lookup.
		/// </summary>
		bool TryGetCached (Guid revisionId, out DocumentRevisionInfo revisionInfo);
		
		IPromise<DocumentInfo_OLD> Get (Guid documentId, bool forceUpdateFromServer);
		IPromise<List<ClientInfo.Document>> GetMine ();
		IPromise<List<ClientInfo.Document>> GetTeamScoped ();
		IPromise Create (Guid clientId, Guid documentId);
		IPromise Delete (Guid clientId, Guid documentId);
		UnityTools.Runtime.StatefulEvent.IStatefulEvent<DocumentAvailability>
			GetAvailability (Guid documentId);
		
		IPromise<DocumentRevisionInfo> GetRevision (Guid revisionId);
		IPromise<DocumentRevisionInfo> GetRevisionByDocumentId (Guid documentId);
		IPromise SaveRevision (Guid clientId, Guid documentId, DocumentRevisionInfo revisionInfo);
		bool RevisionAvailableInCache(Guid revisionId);

	}

}
