/*
 * Shows a team's members as rows, with a create-new row at the top and the current user first, and
 * keeps the rows in step with the scenario's user events. On activation it draws from cached team
 * data if there is any, then redraws when the online fetch completes. Each redraw filters the
 * local cache by the search text and re-initialises the element set row by row. In bulk-move mode,
 * rows marked for move collect user ids in a set, and leaving that mode through the widget passes
 * those ids to the team picker unless a cancel flag was raised first. Subscriptions made on Open
 * are undone on Closing, which also clears the selection.
 */
using System;
using System.Collections.Generic;
using IxvoNo.FenleLin.Helpers;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.UI.Elements.CompositionSystem.UserInfo;
using UnityEngine;
using UnityTools.Runtime;
using UnityTools.UnityRuntime.UI.ElementSet;
using WindowState = IxvoNo.DTS.Enums.WindowState;
using TeammatesInitData = IxvoNo.DTS.WindowInit.Teammates;

namespace IxvoNo.UI.Windows
{
	public class Teammates : Shared.Collection<TeammatesInitData>
	{
		[SerializeField] private ElementSet elementSet;
		/// <summary>
		/// Assigned only in Initializing, so the refresh and mode handlers depend on that state
		/// having run first.
		/// </summary>
		private ElementSet<InfoRoot> elementSetTyped;

		/// <summary>
		/// Users in display order: the current user at index 0, the rest in team order.
		/// </summary>
		private readonly List <UserSummary> dataLocalCache = new List <UserSummary>();
		/// <summary>
		/// Row index maps to a user id; the null entry at index 0 stands for the create-new row.
		/// </summary>
		private readonly List <Guid?> displayedElementsLocalCache = new List <Guid?>();
		/// <summary>
		/// Passed to each existing row to say whether its data came from the online fetch or from
		/// the cache.
		/// </summary>
		private bool localCacheJustUpdatedOnline;
		private readonly HashSet<Guid> selectedForMove = new HashSet<Guid>();
		/// <summary>
		/// Set just before the select widget is switched off, so that exit from select mode does
		/// not open the team picker; OnClickEntityToMoveModeChanged resets it.
		/// </summary>
		private bool cancelMoveRequested;

		protected override void OnWindowStateChanged(WindowState newWindowState)
		{
			base.OnWindowStateChanged(newWindowState);

			switch (newWindowState)
			{
				case WindowState.Activating:
					// The cached team is drawn at once, and the online result below replaces it
					// when it arrives.
					if (ElementBase.Scenario.TryGetTeamFromCache(initData.teamId, out Team team))
					{
						RefreshEverythingWithOfflineData(team);
					}

					ElementBase.Scenario.GetTeam(initData.teamId)
						.Done(RefreshEverythingWithOnlineData)
						.Fail(HandleRefreshException);

					break;
				case WindowState.Open:
					ElementBase.Scenario.OnUserCreated += CreateUser;
					ElementBase.Scenario.OnUserUpdated += UpdateUser;
					ElementBase.Scenario.OnUserDeleted += DeleteUser;
					if (WindowBase.Overlay.MoveSelectedButtonBottomCenter != null)
					{
						WindowBase.Overlay.MoveSelectedButtonBottomCenter.OnClick += OnMoveSelectedClicked;
					}
					if (WindowBase.Overlay.CancelMoveButtonBottomCenter != null)
					{
						WindowBase.Overlay.CancelMoveButtonBottomCenter.OnClick += OnCancelMoveClicked;
					}
					break;
				case WindowState.Initializing: // This is the only time prefabs are not null
					elementSetTyped = elementSet.Typed<InfoRoot>();
					elementSetTyped.OnElementCreated += OnInfoRootCreated;

					break;
				case WindowState.Closing:
					ElementBase.Scenario.OnUserCreated -= CreateUser;
					ElementBase.Scenario.OnUserUpdated -= UpdateUser;
					ElementBase.Scenario.OnUserDeleted -= DeleteUser;
					if (WindowBase.Overlay.MoveSelectedButtonBottomCenter != null)
					{
						WindowBase.Overlay.MoveSelectedButtonBottomCenter.OnClick -= OnMoveSelectedClicked;
					}
					if (WindowBase.Overlay.CancelMoveButtonBottomCenter != null)
					{
						WindowBase.Overlay.CancelMoveButtonBottomCenter.OnClick -= OnCancelMoveClicked;
					}
					// Cleared so the next opening starts with no rows selected for move.
					cancelMoveRequested = false;
					selectedForMove.Clear();

					break;
			}
		}

		protected override void OnConnectionStateChanged(ConnectionState connectionState)
		{
			base.OnConnectionStateChanged(connectionState);

			// Any state other than Online closes the window.
			if (connectionState != ConnectionState.Online)
			{
				CloseThisWindow();
			}
		}

		protected override void OnClickEntityToDeleteModeChanged(bool clickEntityToDeleteMode)
		{
			if (clickEntityToDeleteMode && WindowBase.Overlay.SelectMoveWidgetBottomCenter != null)
			{
				// Turning off click-to-move when user activates delete
				WindowBase.Overlay.SelectMoveWidgetBottomCenter.SetState(false);
			}
			foreach (InfoRoot infoRoot in elementSetTyped.ActiveElements)
			{
				infoRoot.SetMarkedForDeletion(clickEntityToDeleteMode);
			}
		}

		protected override bool SupportsBulkMove => true;

		protected override void OnClickEntityToMoveModeChanged(bool selectMode)
		{
			if (selectMode)
			{
				// Turning off delete mode when user activates click-to-move
				WindowBase.Overlay.DeleteWidgetBottomCenter.SetState(false);
			}
			// The ids are copied here because the selection set is cleared further down.
			Guid[] pendingMove = null;
			if (!selectMode)
			{
				// Turning off the pen widget.
				if (!cancelMoveRequested && selectedForMove.Count > 0)
				{
					// Selection mode was left via pen widget with users selected; hand them to the team picker
					pendingMove = new List<Guid>(selectedForMove).ToArray();
				}
				// Reset on every exit, so one cancel suppresses the picker for that exit only.
				cancelMoveRequested = false;
			}
			foreach (InfoRoot infoRoot in elementSetTyped.ActiveElements)
			{
				infoRoot.SetInSelectMode(selectMode);
				if (!selectMode)
				{
					infoRoot.SetMarkedForMove(false);
				}
			}
			// Leaving select mode drops every selection, so re-entering it starts empty.
			if (!selectMode)
			{
				selectedForMove.Clear();
			}

			if (WindowBase.Overlay.CancelMoveButtonBottomCenter != null)
			{
				WindowBase.Overlay.CancelMoveButtonBottomCenter.SetVisible(selectMode);
			}
			RefreshMoveSelectedButton();

			// The picker opens last, after the rows and buttons already reflect that select mode
			// is off.
			if (pendingMove != null)
			{
				ElementBase.Scenario.ShowTeamPicker(pendingMove);
			}
		}

		private void OnCancelMoveClicked()
		{
			cancelMoveRequested = true;
			if (WindowBase.Overlay.SelectMoveWidgetBottomCenter != null)
			{
				// Listener for this widget leaves select mode
				WindowBase.Overlay.SelectMoveWidgetBottomCenter.SetState(false);
			}
			else
			{
				// With no widget, nothing would consume the flag, so it is cleared here to keep it
				// from suppressing a later exit.
				cancelMoveRequested = false;
			}
		}

		private void RefreshEverythingWithOnlineData(Team team)
		{
			RefreshLocalCache(team, true);
			RefreshView();
		}

		private void RefreshEverythingWithOfflineData(Team team)
		{
			RefreshLocalCache(team, false);
			RefreshView();
		}

		private void CreateUser(Guid userId)
		{
			// Refreshing everything, cuz users can also be moved to other teams and users can also be created outside of this window
			ElementBase.Scenario.GetTeam(initData.teamId)
				.Done(RefreshEverythingWithOnlineData);
		}

		private void UpdateUser(Guid userId)
		{
			// Captured before the request so the callback can tell whether the window has since
			// switched to another team.
			Guid requestedTeamId = initData.teamId;

			ElementBase.Scenario.GetTeam(requestedTeamId)
				.Done(team =>
				{
					// A Unity object that has been destroyed compares equal to null, so this also
					// catches a closed window.
					if (this == null || requestedTeamId != initData.teamId)
					{
						// Window was closed or is for a different team
						return;
					}

					RefreshLocalCache(team, true);
					RefreshView();
				})
				.Fail(ex =>
				{
					if (this != null)
					{
						ElementBase.Scenario.HandleException(ex);
					}
				});
		}

		private void DeleteUser(Guid userId)
		{
			// RemoveAll returns the number removed, so the view is redrawn only when the user was
			// on this team.
			if (dataLocalCache.RemoveAll(x => x.id == userId) > 0)
			{
				RefreshView();
			}
		}

		protected override void OnSearchByTextInputFieldChanged(string searchText)
		{
			RefreshView();
		}

		private void RefreshLocalCache(Team team, bool isOnlineData)
		{
			dataLocalCache.Clear();
			Guid me = ElementBase.Scenario.CurrentUserId;
			foreach (UserSummary summary in team.users)
			{
				if (summary.id == me)
				{
					dataLocalCache.Insert(0, summary);
				}
				else
				{
					dataLocalCache.Add(summary);
				}
			}

			localCacheJustUpdatedOnline = isOnlineData;
		}

		protected override void RefreshView()
		{
			displayedElementsLocalCache.Clear();
			// This placeholder is always row 0, whatever the search text.
			displayedElementsLocalCache.Add(null);
			bool more = false;
			foreach (UserSummary summary in dataLocalCache)
			{
				if (Strings.SearchMatches(summary.displayName, WindowBase.Overlay.SearchByTextInputField.UserInput.Value))
				{
					displayedElementsLocalCache.Add(summary.id);
				}

				// The count includes the placeholder; with DisplayLimit 3, the loop stops after
				// the second match and flags more.
				if (displayedElementsLocalCache.Count >= DisplayLimit)
				{
					more = true;
					break;
				}
			}

			SetHasMore(more);

			// The window may already be destroyed when an async fetch reaches this point.
			if (this != null)
			{
				elementSetTyped.Init(displayedElementsLocalCache.Count, InitializeInfoRoot);
			}
		}

		private void OnInfoRootCreated(InfoRoot root)
		{
			root.OnOpen += OnOpen;
			root.OnDelete += OnDelete;
			root.OnMoveToTeam += OnMoveToTeam;
			root.MarkedForMove.OnValueChanged += marked => OnRowMarkedForMoveChanged(root, marked);
		}

		private void OnMoveToTeam(InfoRoot root)
		{
			if (root.InitData.existing is { } existing)
			{
				ElementBase.Scenario.ShowTeamPicker(existing.userId);
			}
		}

		private void OnRowMarkedForMoveChanged(InfoRoot root, bool marked)
		{
			// The create-new row has no user, so its marks are ignored.
			if (root.InitData.existing is not { } existing) return;
			Guid userId = existing.userId;
			if (marked)
			{
				selectedForMove.Add(userId);
			}
			else
			{
				selectedForMove.Remove(userId);
			}
			RefreshMoveSelectedButton();
		}

		private void RefreshMoveSelectedButton()
		{
			if (WindowBase.Overlay.MoveSelectedButtonBottomCenter == null) return;
			// Shown only while select mode is on and at least one user is marked.
			bool inSelectMode = WindowBase.Overlay.SelectMoveWidgetBottomCenter != null
				&& WindowBase.Overlay.SelectMoveWidgetBottomCenter.State.Value;
			WindowBase.Overlay.MoveSelectedButtonBottomCenter.SetVisible(inSelectMode && selectedForMove.Count > 0);
		}

		private void OnMoveSelectedClicked()
		{
			if (selectedForMove.Count == 0) return;
			// Copied first because switching the widget off clears the selection set.
			Guid[] pendingIds = new List<Guid>(selectedForMove).ToArray();
			if (WindowBase.Overlay.SelectMoveWidgetBottomCenter != null)
			{
				cancelMoveRequested = true; // leaving select mode here does not open the picker a second time
				WindowBase.Overlay.SelectMoveWidgetBottomCenter.SetState(false);
			}
			ElementBase.Scenario.ShowTeamPicker(pendingIds);
		}

		private void InitializeInfoRoot(InfoRoot infoRoot, int index)
		{
			// Index 0 holds null and becomes the create-new row.
			Guid? rowUserId = displayedElementsLocalCache[index];
			if (rowUserId is { } userId)
			{
				infoRoot.InitExisting(userId, localCacheJustUpdatedOnline);
				infoRoot.SetSelected(userId == ElementBase.Scenario.CurrentUserId);
			}
			else
			{
				infoRoot.InitCreateNew();
				infoRoot.SetSelected(false);
			}

			infoRoot.SetVisible(true);
			// Row state is rebuilt from the widgets and the selection set, so rows that are reused
			// match the current modes and marks.
			infoRoot.SetMarkedForDeletion(WindowBase.Overlay.DeleteWidgetBottomCenter.State.Value);
			bool selectMode = WindowBase.Overlay.SelectMoveWidgetBottomCenter != null
				&& WindowBase.Overlay.SelectMoveWidgetBottomCenter.State.Value;
			infoRoot.SetInSelectMode(selectMode);
			// The create-new row is never marked for move.
			infoRoot.SetMarkedForMove(rowUserId != null && selectedForMove.Contains(rowUserId.Value));
		}

		private void OnOpen(InfoRoot root)
		{
			if (root.InitData.existing is { } existing)
			{
				ElementBase.Scenario.OpenUser(existing.userId);
			}
			// This is checked on its own, separately from the existing-user case above.
			if (root.InitData.createNew is not null)
			{
				ElementBase.Scenario.CreateTeammateUser(initData.teamId);
			}
		}

		private void OnDelete(InfoRoot root)
		{
			if (root.InitData.existing is { } existing)
			{
				ElementBase.Scenario.ShowUserDeleteConfirmation(existing.userId, LocalizationKey.CampaignTeammatesDeleteConfirmationText);
			}
		}
	}
}
