/*
 * A window that moves one or more users into a chosen team, in two stages inside one window. In
 * the list stage it fetches all teams, puts the moving user's current team first, filters them by
 * the overlay search text and shows them in an element set. Tapping a team row switches to the
 * detail stage, which fetches that team and instantiates one row per member. Confirm sends one
 * move request per user and closes the window when they all finish, while Back returns to the list
 * with the earlier search text restored. The state, pending target team and in-flight flag decide
 * which handlers may act.
 */
using System;
using System.Collections.Generic;
using IxvoNo.FenleLin.Helpers;
using IxvoNo.FenleLin.UI;
using IxvoNo.UI.Elements;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.WindowInit;
using IxvoNo.Interfaces;
using IxvoNo.UI.Elements.CompositionSystem.TeamInfo;
using IxvoNo.UI.Windows.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.Promises;
using UnityTools.UnityRuntime.UI.ElementSet;
using UserInfoRoot = IxvoNo.UI.Elements.CompositionSystem.UserInfo.InfoRoot;
using WindowState = IxvoNo.DTS.Enums.WindowState;

namespace IxvoNo.UI.Windows
{
    public class MoveUserToTeam : Collection<IxvoNo.DTS.WindowInit.MoveUserToTeam>
    {
        /// <summary>
        /// Which half of the window is showing; handlers for search, row taps, confirm and back
        /// each check it before acting.
        /// </summary>
        private enum MoveState
        {
            List,
            Detail
        }

        [SerializeField] private ElementSet elementSet;

        [SerializeField] private GameObject listRoot;

        [SerializeField] private GameObject detailRoot;

        [SerializeField] private TextLocalizator teamHeaderLabel;

        [SerializeField] private Transform membersParent;

        [SerializeField] private UserInfoRoot memberRowPrefab;

        [SerializeField] private TextLocalizator membersCountLabel;

        [SerializeField] private GameObject emptyMembersLabel;

        [SerializeField] private ButtonSimple confirmButton;

        [SerializeField] private TextLocalizator confirmButtonLabel;

        [SerializeField] private ButtonSimple backButton;

        /// <summary>
        /// Typed view of elementSet, created once during Initializing; the Activating, Open and
        /// search handlers all reach it through RefreshView.
        /// </summary>
        private ElementSet<InfoRoot> elementSetTyped;

        private readonly List<TeamSummary> dataLocalCache = new List<TeamSummary>();

        /// <summary>
        /// Ids of the teams that match the search, in display order; InitializeInfoRoot reads it by
        /// row index, so it must be rebuilt before elementSetTyped.Init.
        /// </summary>
        private readonly List<Guid?> displayedElementsLocalCache = new List<Guid?>();

        /// <summary>
        /// Search text saved when entering detail, so Back can put the list filter back as it was.
        /// </summary>
        private string searchTextToRestoreOnBack = string.Empty;

        /// <summary>
        /// Member rows instantiated by RenderMembers; ClearMemberRows destroys them and empties the
        /// list.
        /// </summary>
        private readonly List<UserInfoRoot> memberRowInstances = new List<UserInfoRoot>();

        /// <summary>
        /// Team of the first effective user, set once that user is fetched during Activating; used
        /// to order and highlight the list.
        /// </summary>
        private Guid currentUserTeamId;

        /// <summary>
        /// Set while move requests are in flight so a second Confirm tap sends nothing; cleared on
        /// failure or on any state change.
        /// </summary>
        private bool moveStarted;

        private MoveState state = MoveState.List;

        /// <summary>
        /// Team chosen in the list; also lets a late GetTeam response check that it still belongs
        /// to the team on screen.
        /// </summary>
        private Guid? pendingTargetTeamId;

        protected override void OnWindowStateChanged(WindowState newWindowState)
        {
            base.OnWindowStateChanged(newWindowState);

            switch (newWindowState)
            {
                case WindowState.Initializing:
                    // Subscriptions made here persist for the window's lifetime; creation hooks
                    // run for every row the element set builds.
                    elementSetTyped = elementSet.Typed<InfoRoot>();
                    elementSetTyped.OnElementCreated += OnInfoRootCreated;
                    confirmButton.OnClick += OnConfirm;
                    backButton.OnClick += OnBack;
                    break;
                case WindowState.Activating:
                    EnterListState();
                    // Only the first effective user's team is looked up, so with several users the
                    // list orders and highlights by that user's team alone.
                    ElementBase.Scenario.GetUser(EffectiveUserIds()[0])
                        .Done(user =>
                        {
                            currentUserTeamId = user.teamId;
                            ReloadTeams(currentUserTeamId);
                        })
                        .Fail(HandleRefreshException);
                    break;
                case WindowState.Open:
                    // Scenario team events are listened to only while Open and removed on Closing,
                    // so a closed window does not refetch.
                    ElementBase.Scenario.OnTeamCreated += ReloadTeams;
                    ElementBase.Scenario.OnTeamUpdated += ReloadTeams;
                    ElementBase.Scenario.OnTeamDeleted += DeleteTeam;
                    break;
                case WindowState.Closing:
                    ElementBase.Scenario.OnTeamCreated -= ReloadTeams;
                    ElementBase.Scenario.OnTeamUpdated -= ReloadTeams;
                    ElementBase.Scenario.OnTeamDeleted -= DeleteTeam;
                    break;
            }
        }

        protected override void OnConnectionStateChanged(ConnectionState connectionState)
        {
            base.OnConnectionStateChanged(connectionState);

            // Any connection state other than GettingInformation closes the window.
            if (connectionState != ConnectionState.GettingInformation)
            {
                CloseThisWindow();
                return;
            }

            HideInapplicableWidgets();
        }

        protected override void OnClickEntityToDeleteModeChanged(bool clickEntityToDeleteMode)
        {
            // Window is a picker, not an entity viewer — there is no delete semantic.
        }

        protected override void OnSearchByTextInputFieldChanged(string searchText)
        {
            // The search field is hidden in detail, and the list is not visible there, so changes
            // are ignored until Back.
            if (state != MoveState.List)
            {
                return;
            }

            RefreshView();
        }

        private void RefreshEverything(IEnumerable<TeamSummary> teams)
        {
            RefreshLocalCache(teams);
            RefreshView();
        }

        private void ReloadTeams(Guid teamId)
        {
            // The id from the event is not used; every create or update refetches the full team
            // list and rebuilds cache and view.
            ElementBase.Scenario.GetTeams().Done(RefreshEverything);
        }

        private void DeleteTeam(Guid teamId)
        {
            if (dataLocalCache.RemoveAll(x => x.id == teamId) > 0)
            {
                RefreshView();
                return;
            }
        }

        private void RefreshLocalCache(IEnumerable<TeamSummary> teams)
        {
            bool featureShowed = ElementBase.Scenario.IsFeatureAvailable(SwitchableFeature.FeatureAutoGeneratedEntitiesProjectsShowed);
            dataLocalCache.Clear();
            foreach (var team in teams)
            {
                if (team.isAutoGenerated && !featureShowed)
                {
                    continue;
                }

                if (team.id == currentUserTeamId)
                {
                    // Example: incoming [X, C, Y] with C as the current team gives [C, X, Y];
                    // other teams keep their incoming order.
                    dataLocalCache.Insert(0, team);
                }
                else
                {
                    dataLocalCache.Add(team);
                }
            }
        }

        protected override void RefreshView()
        {
            displayedElementsLocalCache.Clear();
            var hasMore = false;

            foreach (var team in dataLocalCache)
            {
                if (!Strings.SearchMatches(team.displayName, Overlay.SearchByTextInputField.UserInput.Value))
                {
                    continue;
                }

                displayedElementsLocalCache.Add(team.id);

                // The scan stops once DisplayLimit matches are collected, and hasMore then tells
                // the base to signal more results.
                if (displayedElementsLocalCache.Count >= DisplayLimit)
                {
                    hasMore = true;
                    break;
                }
            }

            SetHasMore(hasMore);

            // A destroyed Unity object compares equal to null, so a team fetch that finishes after
            // the window is destroyed does not touch the element set.
            if (this != null)
            {
                elementSetTyped.Init(displayedElementsLocalCache.Count, InitializeInfoRoot);
            }
        }

        private void OnInfoRootCreated(InfoRoot root)
        {
            root.OnOpen += OnTeamRowOpen;
            // The row prefab is shared with other windows, so edit and merge controls and the
            // current-team badge are turned off here to leave only a pick action.
            StripTeamRowChrome(root);

            // Passing true also searches inactive children, so the badge is found even if
            // currently hidden.
            var currentBadge = root.GetComponentInChildren<CurrentTeamIndicatorBadge>(true);
            if (currentBadge != null)
            {
                currentBadge.SetSuppressed(true);
            }
        }

        private void InitializeInfoRoot(InfoRoot infoRoot, int index)
        {
            var element = displayedElementsLocalCache[index];
            if (element.HasValue)
            {
                infoRoot.InitExisting(element.Value, onlineDataRequest: false);
                // The moving user's current team is shown selected so the picker marks where they
                // are now.
                infoRoot.SetSelected(element.Value == currentUserTeamId);
            }

            infoRoot.SetVisible(true);
            infoRoot.SetMarkedForDeletion(false);
        }

        private void OnTeamRowOpen(InfoRoot root)
        {
            if (state != MoveState.List)
            {
                return;
            }

            // Rows are set up through InitExisting with a team id, so only those carry a team to
            // open; others are ignored.
            var existing = root.InitData.existing;
            if (!existing.HasValue)
            {
                return;
            }

            // Move permission is checked at tap time, not on open, so losing the feature while the
            // window is up closes it on the next tap.
            if (!ElementBase.Scenario.IsFeatureAvailable(SwitchableFeature.FeatureMoveUsersAllowed))
            {
                // we shoul'd close if user don't have this feauture
                CloseThisWindow();
                return;
            }

            EnterDetailState(existing.Value.teamId);
        }

        private void EnterDetailState(Guid teamId)
        {
            // Read before the overlay search field is hidden by RefreshOverlayChrome at the end of
            // this method.
            searchTextToRestoreOnBack = Overlay.SearchByTextInputField.UserInput.Value;
            state = MoveState.Detail;
            pendingTargetTeamId = teamId;
            moveStarted = false;

            if(listRoot  != null)
                listRoot.SetActive(false);
            if(detailRoot != null)
                detailRoot.SetActive(true);

            if(teamHeaderLabel != null)
            {
                // The header shows the cached name right away, or an empty name if the team is not
                // cached, until RenderMembers replaces it with the fetched one.
                string teamDisplayName = ElementBase.Scenario.TryGetTeamFromCache(teamId, out TeamSummary cachedTeam)
                    ? cachedTeam.displayName
                    : string.Empty;
                teamHeaderLabel.Init(LocalizationKey.WindowSelectTeamForMoveUserHeaderLabelFormat, teamDisplayName);
            }

            UpdateConfirmCaption();

            ClearMemberRows();
            if (membersCountLabel != null)
            {
                // Placeholder count while the team is being fetched.
                membersCountLabel.Init("…");
            }

            if (emptyMembersLabel != null)
            {
                emptyMembersLabel.SetActive(false);
            }

            // Copied so the callback can compare against the team requested here, not whatever is
            // pending later.
            var requested = teamId;
            ElementBase.Scenario.GetTeam(teamId)
                .Done(team =>
                {
                    // Example: the user opens team A, goes back and opens team B; A's reply
                    // arrives with pendingTargetTeamId equal to B and is dropped.
                    if (this == null || state != MoveState.Detail || pendingTargetTeamId != requested)
                    {
                        return;
                    }

                    RenderMembers(team);
                })
                .Fail(ex =>
                {
                    // Unlike the success path, failure is shown even if the user has since left
                    // detail, setting the count to zero and showing the empty label.
                    if (this == null)
                    {
                        return;
                    }

                    moveStarted = false;
                    if (membersCountLabel != null)
                    {
                        membersCountLabel.Init(LocalizationKey.WindowSelectTeamForMoveUserMembersCountFormat, 0);
                    }

                    if (emptyMembersLabel != null)
                    {
                        emptyMembersLabel.SetActive(true);
                    }

                    ElementBase.Scenario.HandleException(ex);
                });
            RefreshOverlayChrome();
        }

        private void RenderMembers(Team team)
        {
            // Clearing first keeps rows from piling up if members are rendered again for the same
            // window.
            ClearMemberRows();

            if (teamHeaderLabel != null)
            {
                teamHeaderLabel.Init(LocalizationKey.WindowSelectTeamForMoveUserHeaderLabelFormat, team.displayName);
            }

            var memberCount = 0;
            if (team.users != null)
            {
                foreach (var member in team.users)
                {
                    var instance = Instantiate(memberRowPrefab, membersParent);
                    instance.InitExisting(member.id, onlineDataRequest: true);
                    // Highlights the signed-in user's row, which is not necessarily one of the
                    // users being moved.
                    instance.SetSelected(member.id == ElementBase.Scenario.CurrentUserId);
                    instance.SetMarkedForDeletion(false);
                    instance.SetVisible(true);
                    memberRowInstances.Add(instance);
                    memberCount++;
                }
            }

            if (membersCountLabel != null)
            {
                membersCountLabel.Init(LocalizationKey.WindowSelectTeamForMoveUserMembersCountFormat, memberCount);
            }

            if (emptyMembersLabel != null)
            {
                emptyMembersLabel.SetActive(memberCount == 0);
            }
        }

        private void OnConfirm()
        {
            // Confirm acts only in detail with a target chosen and no move already running.
            if (state != MoveState.Detail || moveStarted || !pendingTargetTeamId.HasValue)
            {
                return;
            }

            moveStarted = true;
            var moves = new List<IPromise>();
            // One request per user, all started at once; the window closes only after the combined
            // promise resolves.
            foreach (var userId in EffectiveUserIds())
            {
                moves.Add(ElementBase.Scenario.MoveUserToTeam(userId, pendingTargetTeamId.Value));
            }

            Deferred.All(moves)
                .Done(CloseThisWindow)
                .Fail(ex =>
                {
                    // Clearing the flag after a failure lets the user press Confirm again;
                    // requests that did succeed are not undone.
                    moveStarted = false;
                    ElementBase.Scenario.HandleException(ex);
                });
        }

        private void OnBack()
        {
            if (state != MoveState.Detail)
            {
                return;
            }

            EnterListState();
            // Search text is restored after the field becomes visible again, then the list is
            // redrawn against it.
            Overlay.SearchByTextInputField.SetText(searchTextToRestoreOnBack);
            RefreshView();
        }

        private void EnterListState()
        {
            state = MoveState.List;
            // Clearing the target makes any GetTeam reply still on its way fail the guard in
            // EnterDetailState.
            pendingTargetTeamId = null;
            moveStarted = false;
            ClearMemberRows();

            if(detailRoot != null)
                detailRoot.SetActive(false);
            if(listRoot != null) 
                listRoot.SetActive(true);

            RefreshOverlayChrome();
        }

        private void RefreshOverlayChrome()
        {
            var isListState = state == MoveState.List;
            // Search and main menu belong to the list; hiding them in detail keeps the search
            // handler from being reached there.
            Overlay.SearchByTextInputField.SetVisible(isListState);
            Overlay.MainMenuButton.SetVisible(isListState);

            HideInapplicableWidgets();
        }

        private void HideInapplicableWidgets()
        {
            // The shared overlay's delete and move widgets have no role in this picker and are
            // hidden on every stage change and connection update.
            Overlay.DeleteWidgetBottomCenter.SetVisible(false);
            Overlay.DeleteWidgetBottomCenter.SetState(false);
            Overlay.CancelButtonBottomCenter.SetVisible(false);
            Overlay.DeleteButtonBottomRight.SetVisible(false);
            Overlay.DeleteButtonCollectionHeaderListLayout.SetVisible(false);

            if (Overlay.SelectMoveWidgetBottomCenter != null)
            {
                Overlay.SelectMoveWidgetBottomCenter.SetVisible(false);
                Overlay.SelectMoveWidgetBottomCenter.SetState(false);
            }

            if (Overlay.MoveSelectedButtonBottomCenter != null)
            {
                Overlay.MoveSelectedButtonBottomCenter.SetVisible(false);
            }

            if (Overlay.CancelMoveButtonBottomCenter != null)
            {
                Overlay.CancelMoveButtonBottomCenter.SetVisible(false);
            }
        }

        private void UpdateConfirmCaption()
        {
            if (confirmButtonLabel == null)
            {
                return;
            }

            var ids = EffectiveUserIds();
            // Exactly one user picks the singular caption, any other count the plural; for three
            // users the plural key gets 3.
            confirmButtonLabel.Init(ids.Length == 1
                    ? LocalizationKey.WindowSelectTeamForMoveUserConfirmButtonLabelSingle
                    : LocalizationKey.WindowSelectTeamForMoveUserConfirmButtonLabelPlural,
                ids.Length);
        }

        private void ClearMemberRows()
        {
            foreach (var row in memberRowInstances)
            {
                // Rows already destroyed elsewhere compare equal to null in Unity and are skipped,
                // but the list is still emptied.
                if (row != null)
                {
                    Destroy(row.gameObject);
                }
            }

            memberRowInstances.Clear();
        }

        private static void StripTeamRowChrome(InfoRoot root)
        {
            // Paths are relative to the row root; a row lacking either child simply keeps what it
            // has.
            var settingsButton = root.transform.Find("Existing/SettingsButton");
            if (settingsButton != null)
            {
                settingsButton.gameObject.SetActive(false);
            }

            var mergeZone = root.transform.Find("Existing/MergeTwoTeamsZone");
            if (mergeZone != null)
            {
                mergeZone.gameObject.SetActive(false);
            }
        }

        private Guid[] EffectiveUserIds()
        {
            // A non-empty userIds array wins; otherwise the single userId is wrapped, so callers
            // always get at least one entry, e.g. null userIds and userId U give [U].
            if (initData.userIds != null && initData.userIds.Length > 0)
            {
                return initData.userIds;
            }

            return new[] { initData.userId };
        }
    }
}
