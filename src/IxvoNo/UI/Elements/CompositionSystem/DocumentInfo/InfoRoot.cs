/*
 * Holds the data a document info element shows and tells its parts to redraw. Each Init method
 * resets the data to NotInitialized and fills one of its three slots, so only one mode is set at a
 * time. For an existing document it shows cached data first, then may fetch the latest revision
 * and redraw again, comparing InitCounter to ignore replies made stale by a later init.
 */
using System;
using System.IO;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class InfoRoot : BaseInfoRoot
	{
		InitData initData = InitData.NotInitialized;

		/// <summary>
		/// Handlers start as no-ops so the events can be raised without a null check.
		/// </summary>
		public event Action<InfoRoot> OnOpen = _ => { };
		public event Action<InfoRoot> OnDelete = _ => { };
		public event Action<InfoRoot, bool> OnSuggestedForSelection = (_, _) => { };

		public InitData InitData => initData;
		
		protected override void Awake()
		{
			base.Awake();

			// Re-raises the base events with this root as the sender.
			base.OnOpen += () => this.OnOpen(this);
			base.OnDelete += () => this.OnDelete(this);
			base.OnSuggestedForSelection += suggested => this.OnSuggestedForSelection(this, suggested);
		}


		public void InitEmpty()
		{
			this.initData = InitData.NotInitialized;
			this.initData.empty = new InitData.Empty();
			this.CallOnInit();
		}

		public void InitCreateNew()
		{
			this.initData = InitData.NotInitialized;
			this.initData.createNew = new InitData.CreateNew();
			this.CallOnInit();
		}
		public void InitExisting(Guid documentId, bool onlineDataRequest)
		{
			if (!ElementBase.Scenario.TryGetDocumentFromCache(documentId, out IxvoNo.DTS.DocumentSummary documentSummary))
			{
				// A document missing from the cache is reported and then shown as empty.
				ElementBase.Scenario.HandleException(new InvalidOperationException("DocumentSummary is expected to be available in cache"));
				this.InitEmpty();
				return;
			}

			initData = InitData.NotInitialized;
			if (ElementBase.Scenario.TryGetDocumentRevisionByDocumentIdFromCache(documentId, out var cachedDocumentRevision))
			{
				initData.existing = InitData.Existing.Convert(documentSummary, cachedDocumentRevision);	
			}
			else
			{
				// Implicit conversion from the summary; it leaves thumbnailId null, so no
				// thumbnail loads until a revision arrives.
				initData.existing = documentSummary;	
			}

			CallOnInit();

			if (!onlineDataRequest) return;

			var lastInitCounter = this.InitCounter;
			ElementBase.Scenario.GetDocumentRevisionByDocumentId(documentId)
					.Done(documentRevision =>
			              {
				              if (this == null) return;
				              if (lastInitCounter != InitCounter) return;

				              initData = InitData.NotInitialized;
				              initData.existing = InitData.Existing.Convert(documentSummary, documentRevision);
				              this.CallOnInit();
			              })
			        .Fail(ex =>
			              {
				              if (this == null) return;
				              if (lastInitCounter != InitCounter) return;

				              // A missing file turns the element empty. The DTS not-found
				              // exception, matched by type name, is ignored, and any other failure
				              // is reported.
				              if (ex is FileNotFoundException)
				              {
					              this.InitEmpty();
				              }
				              else if (ex?.GetType().FullName != "IxvoNo.DTS.Exceptions.NotFoundException")
				              {
					              ElementBase.Scenario.HandleException(ex);
				              }
			              });
		}

	}
}
