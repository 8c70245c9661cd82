/*
 * Shows a window listing document summaries in one of several switchable layouts. The list can be
 * narrowed by the init filter (all documents, or only those with the user's revisions), by search
 * text and by the active header's sort. Summaries from Scenario are filtered and sorted into
 * dataLocalCache. RefreshView narrows them by search text into displayedElementsLocalCache, a list
 * of ids capped at DisplayLimit, and the element set builds one InfoRoot per id. Window state
 * changes drive the lifecycle: the style and first data are set before the opening animation,
 * Scenario events are subscribed while opening and overlay buttons once opened, then both are
 * detached while closing. Created, updated, team and user events trigger a full refetch, while
 * deletions only prune the cache.
 */
using IxvoNo.FenleLin.Helpers;
using IxvoNo.DTS;
using IxvoNo.UI.Elements;
using IxvoNo.UI.Elements.CompositionSystem.DocumentInfo;
using DTSEnums = IxvoNo.DTS.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.Promises;
using UnityTools.UnityRuntime.UI.Element;
using UnityTools.UnityRuntime.UI.ElementSet;

namespace IxvoNo.UI.Windows
{
    public class Documents : IxvoNo.UI.Windows.Shared.Collection<IxvoNo.DTS.WindowInit.Documents>
    {
        /// <summary>
        /// Inspector-configured pairing of a collection style with its view root, element set and
        /// optional list header; SetNewStyle matches entries by the style field.
        /// </summary>
        [Serializable]
        private struct ElementSetWithStyle
        {
            public DTSEnums.CollectionStyle style;
            public ElementBase viewRoot;
            public ElementSet elementSet;
            public DocumentsListViewHeader header;
        }

        [SerializeField] private ElementSetWithStyle[] elementSets;

        /// <summary>
        /// Filtered and sorted summaries from the last fetch or cache read; every RefreshView
        /// starts from this list.
        /// </summary>
        private readonly List<DTS.DocumentSummary> dataLocalCache = new List<DTS.DocumentSummary>();
        /// <summary>
        /// Ids that passed the search, in sort order; entry i is what InitializeInfoRoot gives the
        /// i-th element.
        /// </summary>
        private readonly List<Guid> displayedElementsLocalCache = new List<Guid>();
        /// <summary>
        /// Typed wrapper over the active style's element set, replaced on every style switch.
        /// </summary>
        private ElementSetWithSelectableElements<InfoRoot> elementSetTyped;
        /// <summary>
        /// Header of the active style, null when that style has none, in which case SortLocalCache
        /// uses defaults.
        /// </summary>
        private DocumentsListViewHeader header;
        /// <summary>
        /// Passed to each InfoRoot so it knows whether its id came from online data or from the
        /// local cache.
        /// </summary>
        private bool localCacheJustUpdatedOnline;

        protected override void OnWindowStateChanged(DTSEnums.WindowState newWindowState)
        {
            base.OnWindowStateChanged(newWindowState);

            switch (newWindowState)
            {
                case DTSEnums.WindowState.initBeforeWindowOpeningAnimation:
                    // The style is applied before any refresh, since RefreshView needs
                    // elementSetTyped and sorting reads the header.
                    SetNewStyle(IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.Value);
                    // We're trying to initialize really quickly by using the local cache:
                    if (initData.filter == DTS.WindowInit.Documents.Filter.All && Scenario.TryGetDocumentsFromCache(out var localCache))
                    {
                        RefreshEverythingWithOfflineData(localCache);
                    }
                    // The online fetch runs even after a successful cache read, and its result
                    // replaces the cached list once it arrives.
                    Fetch().Done(RefreshEverythingWithOnlineData).Fail(HandleRefreshException);
                    return;

                case DTSEnums.WindowState.openingAnimation:
                    // Scenario events are attached here and detached only in the closed state, so
                    // refreshes keep working through the closing animation.
                    Scenario.OnDocumentCreated += CreateDocument;
                    Scenario.OnDocumentUpdated += UpdateDocument;
                    Scenario.OnDocumentDeleted += DeleteDocument;
                    Scenario.OnTeamUpdated += OnDocumentScopeMayHaveChanged;
                    Scenario.OnUserUpdated += OnDocumentScopeMayHaveChanged;
                    return;

                case DTSEnums.WindowState.opened:
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.CreateNewDocumentButton.SetVisible(true);
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.CreateNewDocumentButton.OnClick += OnCreateNewDocumentButtonClick;
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.DeleteButtonCollectionHeaderListLayout.OnClick += OnDeleteButtonCollectionHeaderListLayoutClick;
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.OnValueChanged += OnSelectedStyleChanged;
                    // Called once directly so the view matches the switcher's current value; this
                    // re-applies the style and refreshes.
                    OnSelectedStyleChanged(IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.Value);
                    return;

                case DTSEnums.WindowState.closingAnimation:
                    // Overlay handlers are detached as soon as closing starts, so overlay clicks
                    // no longer reach this window.
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.CreateNewDocumentButton.OnClick -= OnCreateNewDocumentButtonClick;
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.DeleteButtonCollectionHeaderListLayout.OnClick -= OnDeleteButtonCollectionHeaderListLayoutClick;
                    IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.OnValueChanged -= OnSelectedStyleChanged;
                    return;

                case DTSEnums.WindowState.closed:
                    Scenario.OnDocumentCreated -= CreateDocument;
                    Scenario.OnDocumentUpdated -= UpdateDocument;
                    Scenario.OnDocumentDeleted -= DeleteDocument;
                    Scenario.OnTeamUpdated -= OnDocumentScopeMayHaveChanged;
                    Scenario.OnUserUpdated -= OnDocumentScopeMayHaveChanged;
                    return;
            }
        }

        /// <summary>
        /// Only active elements are marked here; elements built later take the flag from the delete
        /// widget state in InitializeInfoRoot.
        /// </summary>
        protected override void OnClickEntityToDeleteModeChanged(bool clickEntityToDeleteMode)
        {
            foreach (var element in elementSetTyped.ActiveElements)
            {
                element.SetMarkedForDeletion(clickEntityToDeleteMode);
            }
        }

        /// <summary>
        /// MyDocumentsOnly uses GetMyDocuments; any other filter uses GetDocuments.
        /// </summary>
        private IPromise<IEnumerable<DTS.DocumentSummary>> Fetch()
        {
            return initData.filter == DTS.WindowInit.Documents.Filter.MyDocumentsOnly
                ? Scenario.GetMyDocuments()
                : Scenario.GetDocuments();
        }

        private void RefreshEverythingWithOnlineData(IEnumerable<DTS.DocumentSummary> documents)
        {
            RefreshLocalCache(documents, true);
            SortLocalCache();
            RefreshView();
        }

        /// <summary>
        /// Same steps as the online path, but the flag passed to RefreshLocalCache records the data
        /// as offline.
        /// </summary>
        private void RefreshEverythingWithOfflineData(IEnumerable<DTS.DocumentSummary> documents)
        {
            RefreshLocalCache(documents, false);
            SortLocalCache();
            RefreshView();
        }

        /// <summary>
        /// The id is unused; the whole list is refetched and rebuilt as online data.
        /// </summary>
        private void CreateDocument(Guid documentId)
        {
            // We're lazy loading (refreshing all documents) for now.
            Fetch().Done(RefreshEverythingWithOnlineData);
        }

        private void UpdateDocument(Guid documentId)
        {
            // We're lazy loading (refreshing all documents) for now.
            Fetch().Done(documents =>
            {
                // Unity's overloaded equality makes a destroyed component compare equal to null,
                // so a result arriving after destruction is dropped.
                if (this == null)
                {
                    return;
                }

                RefreshLocalCache(documents, true);
                SortLocalCache();
                RefreshView();
            });
        }

        /// <summary>
        /// Team or user changes can alter which documents are visible, so the full list is
        /// refetched; errors are reported only while the window still exists.
        /// </summary>
        private void OnDocumentScopeMayHaveChanged(Guid _)
        {
            Fetch().Done(documents =>
            {
                if (this == null)
                {
                    return;
                }

                RefreshEverythingWithOnlineData(documents);
            }).Fail(ex =>
            {
                if (this != null)
                {
                    Scenario.HandleException(ex);
                }
            });
        }

        /// <summary>
        /// No fetch here: every summary with the id is removed, and the view is redrawn only if at
        /// least one was removed.
        /// </summary>
        private void DeleteDocument(Guid documentId)
        {
            // Maybe there are changes of local state (e.g. document was deleted but wasn't removed from local cache):
            if (dataLocalCache.RemoveAll(x => x.id == documentId) > 0)
            {
                // We need to refresh the UI based on the updated local cache:
                RefreshView();
            }
        }

        /// <summary>
        /// Search text only filters dataLocalCache inside RefreshView, so no refetch or resort is
        /// needed.
        /// </summary>
        protected override void OnSearchByTextInputFieldChanged(string searchText)
        {
            RefreshView();
        }

        /// <summary>
        /// The cache is rebuilt from scratch; under MyDocumentsOnly a summary is kept only if
        /// hasMyRevisions is true, so fetched results are filtered again locally.
        /// </summary>
        private void RefreshLocalCache(IEnumerable<DTS.DocumentSummary> documents, bool isOnlineData)
        {
            dataLocalCache.Clear();
            foreach (var document in documents)
            {
                if (initData.filter != DTS.WindowInit.Documents.Filter.MyDocumentsOnly || document.hasMyRevisions)
                {
                    dataLocalCache.Add(document);
                }
            }

            localCacheJustUpdatedOnline = isOnlineData;
        }

        private void SortLocalCache()
        {
            // Without a header, the default sort type is used together with its own default order.
            DocumentsListViewHeader.SortType sortType = header == null ? DocumentsListViewHeader.DefaultSortType : header.CurrentSortType.Value;
            DocumentsListViewHeader.SortOrder sortOrder = header == null
                ? DocumentsListViewHeader.GetDefaultSortOrder(DocumentsListViewHeader.DefaultSortType)
                : header.CurrentSortOrder.Value;
            Comparison<DTS.DocumentSummary> comparison = null;

            // Descending flips the sign of each comparison: names "A" and "B" give -1 ascending
            // but +1 descending, so "B" comes first.
            int sortOrderMultiplier = sortOrder == DocumentsListViewHeader.SortOrder.Ascending ? 1 : -1;
            switch (sortType)
            {
                case DocumentsListViewHeader.SortType.Name:
                    comparison = (a, b) => sortOrderMultiplier * a.name.CompareTo(b.name);
                    break;
                case DocumentsListViewHeader.SortType.CreatedDate:
                    comparison = (a, b) => sortOrderMultiplier * a.createdDate.CompareTo(b.createdDate);
                    break;
                case DocumentsListViewHeader.SortType.LastModifiedDate:
                    comparison = (a, b) => sortOrderMultiplier * a.lastModifiedDate.CompareTo(b.lastModifiedDate);
                    break;

                // An unknown sort type is reported and the cache keeps its current order.
                default:
                    Scenario.HandleException(new NotSupportedException($"Unsupported {nameof(DocumentsListViewHeader.SortType)} {sortType}"));
                    break;
            }

            if (comparison != null)
            {
                // List.Sort is not stable, so entries with equal keys may swap places between
                // sorts.
                dataLocalCache.Sort(comparison);
            }
        }

        protected override void RefreshView()
        {
            var searchText = IxvoNo.FenleLin.UI.WindowBase.Overlay.SearchByTextInputField.UserInput.Value;
            // Unnamed documents are matched against the lowercased localized placeholder, computed
            // once for all entries.
            var hasNoNameTextToSearch = Strings.SearchMatches(
                Scenario.GetLocalization(DTSEnums.LocalizationKey.noName).Value.ToLower(),
                searchText);

            displayedElementsLocalCache.Clear();
            bool hasMore = false;
            foreach (var element in dataLocalCache)
            {
                if (string.IsNullOrEmpty(element.name)
                    ? hasNoNameTextToSearch
                    : Strings.SearchMatches(element.name, searchText))
                {
                    displayedElementsLocalCache.Add(element.id);
                }

                // Collection stops at DisplayLimit matches; with a limit of 100, finding the 100th
                // match sets hasMore even if no later summary would match.
                if (displayedElementsLocalCache.Count >= DisplayLimit)
                {
                    hasMore = true;
                    break;
                }
            }
            SetHasMore(hasMore);

            if (this != null) // this might have been destroyed
            {
                // Init is given the count and builds that many elements, each filled in through
                // InitializeInfoRoot.
                elementSetTyped.Init(displayedElementsLocalCache.Count, InitializeInfoRoot);
            }

            RefreshOverlayButtonsVisibility();
        }

        private void OnCreateNewDocumentButtonClick()
        {
            // The window does not add the new document itself; the list changes only when Scenario
            // raises its created event.
            Scenario.CreateDocument(initData.filter == DTS.WindowInit.Documents.Filter.MyDocumentsOnly);
        }

        private void OnSelectedStyleChanged(DTSEnums.CollectionStyle style)
        {
            SetNewStyle(style);
            RefreshView();
        }

        private void OnDeleteButtonCollectionHeaderListLayoutClick()
        {
            // The list layout's header delete button acts on the single selected element and uses
            // the same confirmation as per-element delete.
            var selectedElement = elementSetTyped.SelectedElement;
            if (selectedElement != null)
            {
                OnDelete(selectedElement);
            }
        }

        /// <summary>
        /// The old element set is cleared and header handlers detached first, so stale elements and
        /// headers no longer trigger sorting or refresh.
        /// </summary>
        private void SetNewStyle(DTSEnums.CollectionStyle style)
        {
            if (elementSetTyped != null)
            {
                elementSetTyped.Clear(); // Cleanup firstly
                elementSetTyped = null;
            }

            if (header != null) // Cleanup firstly
            {
                header.CurrentSortType.OnValueChanged -= OnHeaderSortTypeChanged;
                header.CurrentSortOrder.OnValueChanged -= OnHeaderSortOrderChanged;
                header = null;
            }

            foreach (var elementSetStyle in elementSets)
            {
                if (elementSetStyle.style == style)
                {
                    elementSetStyle.viewRoot.SetVisible(true);
                    elementSetTyped = elementSetStyle.elementSet.TypedWithSelectableElements<InfoRoot>();
                    elementSetTyped.AddAllChildElementsToTheList(); // We cache because we need it dozens to thousands of times
                    // Each element the set creates is wired through OnInfoRootCreated.
                    elementSetTyped.OnElementCreated += OnInfoRootCreated;

                    header = elementSetStyle.header;
                    if (header != null)
                    {
                        header.CurrentSortType.OnValueChanged += OnHeaderSortTypeChanged;
                        header.CurrentSortOrder.OnValueChanged += OnHeaderSortOrderChanged;
                    }
                }
                else
                {
                    elementSetStyle.viewRoot.SetVisible(false);
                }
            }
        }

        /// <summary>
        /// Header changes resort the existing cache without fetching.
        /// </summary>
        private void OnHeaderSortOrderChanged(DocumentsListViewHeader.SortOrder sortOrder)
        {
            SortLocalCache();
            RefreshView();
        }

        /// <summary>
        /// Same as a sort order change: the existing cache is resorted and redrawn.
        /// </summary>
        private void OnHeaderSortTypeChanged(DocumentsListViewHeader.SortType sortType)
        {
            SortLocalCache();
            RefreshView();
        }

        private void OnInfoRootCreated(InfoRoot root)
        {
            // Selection changes only update overlay buttons; open, delete and suggestion are
            // routed to this window's handlers.
            root.Selected.OnValueChanged += OnInfoRootSelectedChanged;
            root.OnOpen += OnOpen;
            root.OnDelete += OnDelete;
            root.OnSuggestedForSelection += OnSuggestedForSelection;
        }

        private void InitializeInfoRoot(InfoRoot infoRoot, int index)
        {
            // The index refers to displayedElementsLocalCache as filled by the last RefreshView.
            var documentId = displayedElementsLocalCache[index];
            infoRoot.InitExisting(documentId, localCacheJustUpdatedOnline);
            // Only in the icon/details layout is the currently opened document shown as selected;
            // in other layouts elements start unselected.
            infoRoot.SetSelected(IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.Value == DTSEnums.CollectionStyle.Icon_MiddleCol_DetailsRightCol
                && Scenario.OpenedDocumentId.HasValue
                && Scenario.OpenedDocumentId.Value == documentId);
            infoRoot.SetVisible(true);
            infoRoot.SetMarkedForDeletion(IxvoNo.FenleLin.UI.WindowBase.Overlay.DeleteWidgetBottomCenter.State.Value);
        }

        private void OnInfoRootSelectedChanged(bool selected)
        {
            RefreshOverlayButtonsVisibility();
        }

        /// <summary>
        /// Opening happens only for elements set up for an existing document, and only if the
        /// helper accepts the current connection state and availability.
        /// </summary>
        private void OnOpen(InfoRoot root)
        {
            var elementInitData = root.InitData.existing;
            if (elementInitData.HasValue)
            {
                var connectionState = Scenario.GetConnectionState().Value;
                var elementAvailability = Scenario.GetDocumentAvailability(elementInitData.Value.documentId).Value;

                if (IxvoNo.FenleLin.Helpers.Documents.CanOpenDocument(connectionState, elementAvailability))
                {
                    Scenario.OpenDocument(elementInitData.Value.documentId);
                }
            }
        }

        /// <summary>
        /// Only a confirmation is shown here; the cache is pruned only when the deleted event
        /// reaches DeleteDocument.
        /// </summary>
        private void OnDelete(InfoRoot root)
        {
            var elementInitData = root.InitData.existing;
            if (elementInitData.HasValue)
            {
                Scenario.ShowDocumentDeleteConfirmation(elementInitData.Value.documentId, DTSEnums.LocalizationKey.collectionConfirmationDelete);
            }
        }

        private void OnSuggestedForSelection(InfoRoot root, bool suggested)
        {
            // Suggesting selects this root alone, while withdrawing clears the whole selection,
            // whichever element held it.
            elementSetTyped.SetSingleSelected(suggested ? root : null);
        }

        private void RefreshOverlayButtonsVisibility()
        {
            // The delete widget appears only in the icon/details layout and outside viewer mode.
            IxvoNo.FenleLin.UI.WindowBase.Overlay.DeleteWidgetBottomCenter.SetVisible(
                !Scenario.DocumentViewerMode
                && IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.Value == DTSEnums.CollectionStyle.Icon_MiddleCol_DetailsRightCol);

            // In the list layout with a selection, the header delete button takes the style
            // switcher's place; otherwise the switcher is shown and the button hidden.
            var deleteSelectedElement = elementSetTyped.SelectedElement != null && IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SelectedValue.Value == DTSEnums.CollectionStyle.List;
            IxvoNo.FenleLin.UI.WindowBase.Overlay.DeleteButtonCollectionHeaderListLayout.SetVisible(deleteSelectedElement);
            IxvoNo.FenleLin.UI.WindowBase.Overlay.CollectionStyleSwitcher.SetVisible(!deleteSelectedElement);
        }
    }
}
