/*
 * Base for collection windows that page their contents and wire shared overlay controls while
 * shown. On Showed it subscribes to search input, the delete toggle, the optional move toggle and
 * the connection state. It then applies the current connection state and hooks the ScrollRects
 * below it. Hiding removes the same handlers. Scrolling to the bottom raises the page count and
 * calls RefreshView, so subclasses size their query by DisplayLimit and report through SetHasMore.
 */
using System;
using System.Collections.Generic;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using static IxvoNo.Interfaces.IWindowsOverlay;
using IxvoNo.Scenario.Windows.WindowInitData.Shared;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.Promises;
using WindowState = IxvoNo.DTS.Enums.WindowState;

namespace IxvoNo.UI.Windows.Shared;

public abstract class Collection<T> : WindowBase<T> where T : CollectionInitData
{
	private int shownPages = 1;

	/// <summary>
	/// Cleared on each auto-load and set again only after scrolling back above 0.1, so one trip to
	/// the bottom loads just one more page.
	/// </summary>
	private bool canAutoLoad = true;
	private bool hasMoreToShow;

	private readonly List<ScrollRect> scrollRects = new();

	protected int DisplayLimit => Scenario.GetMaxElementsCountInCollectionWindow() * shownPages;

	protected override void OnWindowStateChanged(WindowState newWindowState)
	{
		base.OnWindowStateChanged(newWindowState);

		switch (newWindowState)
		{
			case WindowState.Showed:
				Overlay.SearchByTextInputField.UserInput.OnValueChanged += OnSearchByTextInputFieldChanged;
				Overlay.DeleteWidgetBottomCenter.State.OnValueChanged += OnClickEntityToDeleteModeChanged;
				if (Overlay.SelectMoveWidgetBottomCenter != null)
				{
					Overlay.SelectMoveWidgetBottomCenter.State.OnValueChanged += OnClickEntityToMoveModeChanged;
				}
				Scenario.GetConnectionState().OnValueChanged += OnConnectionStateChanged;
				OnConnectionStateChanged(Scenario.GetConnectionState().Value);
				HookScrollAutoLoad();
				break;
			case WindowState.Hiding:
				Overlay.SearchByTextInputField.UserInput.OnValueChanged -= OnSearchByTextInputFieldChanged;
				Overlay.DeleteWidgetBottomCenter.State.OnValueChanged -= OnClickEntityToDeleteModeChanged;
				if (Overlay.SelectMoveWidgetBottomCenter != null)
				{
					Overlay.SelectMoveWidgetBottomCenter.State.OnValueChanged -= OnClickEntityToMoveModeChanged;
				}
				Scenario.GetConnectionState().OnValueChanged -= OnConnectionStateChanged;
				UnhookScrollAutoLoad();
				break;
		}
	}

	protected virtual void OnConnectionStateChanged(ConnectionState connectionState)
	{
		// Changes are allowed only when online and outside document viewer mode. Otherwise the
		// toggles are hidden and forced off, so no delete or move mode stays active.
		var iCanMakeChanges = !Scenario.DocumentViewerMode && connectionState == ConnectionState.Online;

		Overlay.DeleteWidgetBottomCenter.SetVisible(iCanMakeChanges);
		if (!iCanMakeChanges)
		{
			Overlay.DeleteWidgetBottomCenter.SetState(false);
		}
		if (Overlay.SelectMoveWidgetBottomCenter != null)
		{
			Overlay.SelectMoveWidgetBottomCenter.SetVisible(iCanMakeChanges && SupportsBulkMove);
			if (!iCanMakeChanges || !SupportsBulkMove)
			{
				Overlay.SelectMoveWidgetBottomCenter.SetState(false);
			}
		}
	}

	protected virtual bool SupportsBulkMove => false;

	protected abstract void OnClickEntityToDeleteModeChanged(bool clickEntityToDeleteMode);

	protected virtual void OnClickEntityToMoveModeChanged(bool selectMode)
	{
		// Default no-op. Overridden by collections supporting bulk move selection.
	}

	protected abstract void OnSearchByTextInputFieldChanged(string searchText);

	protected void SetHasMore(bool hasMore) => hasMoreToShow = hasMore;

	private void HookScrollAutoLoad()
	{
		// Removes old listeners first so repeated showing never registers OnScrolled twice;
		// inactive children are included.
		UnhookScrollAutoLoad();
		GetComponentsInChildren(true, scrollRects);
		foreach (var r in scrollRects)
		{
			r.onValueChanged.AddListener(OnScrolled);
		}
	}

	private void UnhookScrollAutoLoad()
	{
		foreach (var r in scrollRects)
		{
			if (r != null)
			{
				r.onValueChanged.RemoveListener(OnScrolled);
			}
		}

		scrollRects.Clear();
	}

	private void OnScrolled(Vector2 normalizedPosition)
	{
		if (normalizedPosition.y > 0.1f)
		{
			canAutoLoad = true;
		}

		// A y of 0 is the bottom of a vertical scroll. The gap up to 0.1 keeps jitter near the
		// bottom from re-arming the load.
		if (normalizedPosition.y <= 0.02f && hasMoreToShow && canAutoLoad)
		{
			canAutoLoad = false;
			shownPages++;
			RefreshView();
		}
	}

	protected abstract void RefreshView();

	protected void HandleRefreshException(Exception exception)
	{
		// Connection losses are only logged; any other exception goes to the scenario's general
		// handler.
		if (Scenario.IsConnectionLoss(exception))
		{
			Scenario.LogException(exception);
			return;
		}

		Scenario.HandleException(exception);
	}
}
