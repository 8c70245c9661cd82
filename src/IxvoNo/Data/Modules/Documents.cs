/*
 * Caches documents and their revisions in memory and on disk in front of the server API, and
 * tracks availability for each document. Reads check memory first, then the server, and fall back
 * to the disk copy when the server call fails with DisconnectException. Create and SaveRevision
 * add the document id to a pending-changes list on disk before calling the server. When the server
 * connector reports no deferred data, that list is cleared and the tracked availabilities are
 * recomputed. GetAvailability creates availability events on first request, and the
 * pending-changes handlers and GetRevisionByDocumentId refresh them.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Helpers;
using IxvoNo.Interfaces;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Data.Modules
{
	public class Documents : IDocuments
	{
		/// <summary>
		/// Initialized with empty handlers, so raising an event with no subscribers does not throw.
		/// </summary>
		public event Action<DocumentInfo_OLD> OnCreated = x => { };
		public event Action<DocumentInfo_OLD> OnChanged = x => { };
		public event Action<GuidSerializable> OnDeleted = x => { };

		private readonly Data data;

		private readonly ISmartCacheMulti<DocumentInfo_OLD> documentsCache;
		private readonly ISmartCacheMulti<DocumentRevisionInfo> documentRevisionsCache;
		/// <summary>
		/// Ids of documents sent since deferred data was last flushed; GetDocumentAvailability
		/// reads this list from disk.
		/// </summary>
		private readonly ISmartCacheSingle<GuidsList> documentPendingChanges;
		/// <summary>
		/// Holds entries only for ids passed to GetAvailability; other methods update an entry only
		/// when one is present.
		/// </summary>
		private readonly Dictionary<Guid, StatefulEventInt<DocumentAvailability>> documentAvailabilities;

		public Documents(Data data, ILocalCache localCache)
		{
			this.data = data;

			documentRevisionsCache = localCache.CreateSmartCacheMultiJson<DocumentRevisionInfo>("document-revision-{0}.json");
			documentsCache = localCache.CreateSmartCacheMultiJson<DocumentInfo_OLD>("document-{0}.json");
			documentPendingChanges = localCache.CreateSmartCacheSingleJson<GuidsList>("document-pending-changes.json");

			documentAvailabilities = new Dictionary<Guid, StatefulEventInt<DocumentAvailability>>();

			// Creates an empty pending list on first use, so the file exists before any Edit or
			// disk read.
			if (!documentPendingChanges.ExistsOnDisk())
				documentPendingChanges.Save(new GuidsList { guids = new List<GuidSerializable>() });

			this.data.ServerConnector.HasDeferredData.OnValueChanged += HasDeferredData_OnValueChanged;
			// Applies the current value at once: if nothing is deferred at construction, pending
			// ids left on disk are cleared now rather than at the next change.
			HasDeferredData_OnValueChanged(this.data.ServerConnector.HasDeferredData.Value);
		}

		private void HasDeferredData_OnValueChanged(bool hasDeferredData)
		{
			// Only a change to false flushes the pending list; true values are ignored.
			if (!hasDeferredData)
				OnPendingChangesSubmit();
		}


		/// <summary>
		/// Looks up the id string in memory only; unlike Get it never touches disk or the server.
		/// The two overloads differ only in the type of the out parameter.
		/// </summary>
		public bool TryGetCached(Guid documentId, out DocumentInfo_OLD documentInfo)
		{
			return documentsCache.TryLoadFromMemory(documentId.ToString(), out documentInfo);
		}

		public bool TryGetCached(Guid revisionId, out DocumentRevisionInfo revisionInfo)
		{
			return documentRevisionsCache.TryLoadFromMemory(revisionId.ToString(), out revisionInfo);
		}

		/// <summary>
		/// A forced update skips the memory check and also the disk fallback, so it either returns
		/// server data or fails.
		/// </summary>
		public IPromise<DocumentInfo_OLD> Get(Guid documentId, bool forceUpdateFromServer)
		{
			// try load from memory
			if (!forceUpdateFromServer && documentsCache.TryLoadFromMemory(documentId.ToString(), out DocumentInfo_OLD documentInfo))
			{
				return Deferred<DocumentInfo_OLD>.Resolved(documentInfo);
			}

			// load from server
			Deferred<DocumentInfo_OLD> resultPromise = Deferred<DocumentInfo_OLD>.GetFromPool();
			data.ServerAPI.GetDocument(documentId)
				.Done(documentInfo =>
				{
					documentsCache.Save(documentId.ToString(), documentInfo);
					resultPromise.Resolve(documentInfo);
				})
				.Fail(ex =>
				{
					// The disk copy is used only for an unforced request that failed with
					// DisconnectException; any other error rejects even when a disk copy exists.
					if (!forceUpdateFromServer && ex is DisconnectException && documentsCache.TryLoadFromDisk(documentId.ToString(), out DocumentInfo_OLD documentInfo))
						resultPromise.Resolve(documentInfo);
					else
						resultPromise.Reject(ex);
				});
			return resultPromise;
		}

		public IPromise<List<ClientInfo.Document>> GetMine()
		{
			return data.ServerAPI.GetMyDocuments();
		}

		public IPromise<List<ClientInfo.Document>> GetTeamScoped()
		{
			return data.ServerAPI.GetTeamDocuments();
		}


		public IPromise Create(Guid clientId, Guid documentId)
		{
			// Marked pending before the server call, so a tracked availability shows Submitting
			// while the request runs.
			OnPendingChangesAdd(documentId);

			IPromise resultPromist = data.ServerAPI.AddDocument(clientId, documentId);

			resultPromist.Done(() =>
			{
				// Cached as a document with no revisions, so later Get calls resolve from memory
				// without a server trip.
				DocumentInfo_OLD documentInfo = new DocumentInfo_OLD(documentId);
				documentsCache.Save(documentId.ToString(), documentInfo);
				data.ClientsInt.HandleDocumentCreation(clientId, documentId);
				OnCreated(documentInfo);
			});

			return resultPromist;
		}

		public IPromise Delete(Guid clientId, Guid documentId)
		{
			IPromise resultPromist = data.ServerAPI.DeleteDocument(documentId);

			resultPromist.Done(() =>
			{
				documentsCache.Delete(documentId.ToString());
				data.ClientsInt.HandleDocumentDeletion(clientId, documentId);
				OnDeleted(documentId);
			});

			return resultPromist;
		}


		public IStatefulEvent<DocumentAvailability> GetAvailability(Guid documentId)
		{
			if (documentAvailabilities.TryGetValue(documentId, out StatefulEventInt<DocumentAvailability> value))
				return value;

			// Created as Invalid and stored before the real state is computed. It is then set with
			// the pending check on, so a document still being sent reports Submitting.
			value = StatefulEventInt.CreateEnum<DocumentAvailability>(DocumentAvailability.Invalid);
			documentAvailabilities.Add(documentId, value);
			value.Set(GetDocumentAvailability(documentId, true));
			return value;
		}


		public IPromise<DocumentRevisionInfo> GetRevision(Guid revisionId)
		{
			// try load from memory
			if (documentRevisionsCache.TryLoadFromMemory(revisionId.ToString(), out DocumentRevisionInfo revisionInfo))
				return Deferred<DocumentRevisionInfo>.Resolved(revisionInfo);

			// load from server
			Deferred<DocumentRevisionInfo> resultPromise = Deferred<DocumentRevisionInfo>.GetFromPool();
			data.ServerAPI.GetDocumentRevision(revisionId)
				.Done(documentRevisionInfo =>
				{
					documentRevisionsCache.Save(revisionId.ToString(), documentRevisionInfo);
					resultPromise.Resolve(documentRevisionInfo);
				})
				.Fail(ex =>
				{
					if (ex is DisconnectException && documentRevisionsCache.TryLoadFromDisk(revisionId.ToString(), out DocumentRevisionInfo documentRevisionInfo))
						resultPromise.Resolve(documentRevisionInfo);
					else
						resultPromise.Reject(ex);
				});
			return resultPromise;
		}

		/// <summary>
		/// Chains Get (memory or server) with GetRevision on the latest revision; a document
		/// without revisions rejects with NotFoundException.
		/// </summary>
		public IPromise<DocumentRevisionInfo> GetRevisionByDocumentId(Guid documentId)
		{
			Deferred<DocumentRevisionInfo> resultPromise = Deferred<DocumentRevisionInfo>.GetFromPool();
			Get(documentId, false)
				.Done(documentInfo =>
				{
					if (documentInfo.HasRevisions)
					{
						Guid revisionId = documentInfo.GetLatestRevisionId();
						GetRevision(revisionId)
							.Done(revision =>
							{
								// Loading the revision may have put it on disk, so a tracked
								// availability is recomputed before resolving.
								if (documentAvailabilities.TryGetValue(documentId, out StatefulEventInt<DocumentAvailability> value))
									value.Set(GetDocumentAvailability(documentId, true));

								resultPromise.Resolve(revision);
							})
							.Fail(ex =>
							{
								resultPromise.Reject(ex);
							});
					}
					else
					{
						resultPromise.Reject(new NotFoundException());
					}
				})
				.Fail(ex =>
				{
					resultPromise.Reject(ex);
				});
			return resultPromise;
		}


		public IPromise SaveRevision(Guid clientId, Guid documentId, DocumentRevisionInfo revisionInfo)
		{
			OnPendingChangesAdd(documentId);

			IPromise resultPromist = data.ServerAPI.SaveDocumentRevision(documentId, revisionInfo);

			resultPromist.Done(() =>
			{
				documentRevisionsCache.Save(revisionInfo.id.ToString(), revisionInfo);
				// Appends the new revision id to the cached document and sets hasMyRevisions.
				documentsCache.Edit(documentId.ToString(), document =>
				{
					document.hasMyRevisions = true;
					document.revisions.Add(revisionInfo.id);
					return document;
				});
				data.ClientsInt.HandleDocumentUpdate(clientId, documentId, revisionInfo);
				// Reads the edited document back through Get, from memory first, and raises
				// OnChanged with it.
				Get(documentId, false).Done(OnChanged);
			});

			return resultPromist;
		}

		public bool RevisionAvailableInCache(Guid revisionId)
		{
			// Checks the disk copy only, so a revision held just in memory counts as not cached.
			return documentRevisionsCache.ExistsOnDisk(revisionId.ToString());
		}


		/// <summary>
		/// Appends without a duplicate check, so a document saved twice is listed twice until the
		/// next submit clears the list.
		/// </summary>
		private void OnPendingChangesAdd(Guid documentId)
		{
			documentPendingChanges.Edit(documentsList =>
			{
				documentsList.guids.Add(documentId);
				return documentsList;
			});

			if (documentAvailabilities.TryGetValue(documentId, out StatefulEventInt<DocumentAvailability> value))
				value.Set(DocumentAvailability.Submitting);
		}

		private void OnPendingChangesSubmit()
		{
			documentPendingChanges.Edit(documentsList =>
			{
				foreach (GuidSerializable documentId in documentsList.guids)
				{
					if (documentAvailabilities.TryGetValue(documentId, out StatefulEventInt<DocumentAvailability> value))
					{
						// The pending check is skipped because every listed id is about to be
						// cleared; with it, each id would still read Submitting.
						value.Set(GetDocumentAvailability(documentId, false));
					}
				}

				documentsList.guids.Clear();
				return documentsList;
			});
		}

		
		/// <summary>
		/// Runs its checks in order and returns at the first match: pending (if requested),
		/// document on disk, has revisions, latest revision on disk, then all referenced images and
		/// products cached. For example, a document and its latest revision on disk with one
		/// referenced image missing gives NeedToDownload. A document with no revisions is Ready
		/// with no further checks.
		/// </summary>
		private DocumentAvailability GetDocumentAvailability(Guid documentId, bool applyDocumentPendingChangesCheck)
		{
			if (applyDocumentPendingChangesCheck)
			{
				// If the pending list can't be read from disk, the check is skipped and the result
				// comes from the cached data.
				if (documentPendingChanges.TryLoadFromDisk(out GuidsList documentsList))
				{
					if (documentsList.guids.Contains(documentId))
					{
						return DocumentAvailability.Submitting;
					}
				}
			}
			if (!documentsCache.TryLoadFromDisk(documentId.ToString(), out DocumentInfo_OLD documentInfo))
			{
				return DocumentAvailability.NeedToDownload;
			}
			if (!documentInfo.HasRevisions)
			{
				return DocumentAvailability.Ready;
			}
			if (!documentRevisionsCache.TryLoadFromDisk(documentInfo.GetLatestRevisionId().ToString(), out DocumentRevisionInfo revisionInfo))
			{
				return DocumentAvailability.NeedToDownload;
			}

			HashSet<Guid> images = DocumentHelper.GetAllReferencedImages(revisionInfo);
			if (!data.ImagesInt.AvailableInCache(images))
			{
				return DocumentAvailability.NeedToDownload;
			}

			HashSet<Guid> products = DocumentHelper.GetAllReferencedProducts(revisionInfo);
			if (!data.ProductsProvider.AvailableInCache(products))
			{
				return DocumentAvailability.NeedToDownload;
			}

			return DocumentAvailability.Ready;
		}
	}
}
