using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.DTS.Enums;
using IxvoNo.FenleLin.UI;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Modules;
using UnityEngine;
using UnityTools.Runtime.Promises;
using UnityTools.Runtime.StatefulEvent;
using WindowState = IxvoNo.DTS.Enums.WindowState;

namespace IxvoNo.UI
{
	/// <summary>
	/// Opens the windows from their views under its own transform, each with its init data, and keeps them in a stack:
	/// a window that clears the previous stack closes the others, a popup goes over the top window (which loses the
	/// focus), any other window hides the ones below until it closes. A window's close command hides and destroys it;
	/// the window below is then opened again, so that it sets up its overlay widgets anew. Holds the WindowsOverlay of
	/// its prefab and the drag-and-drop manager, which it runs each frame.
	/// </summary>
	public class WindowsManager : MonoBehaviour, IWindowsManager
	{
		/// <summary>
		/// Bookkeeping for one window on the stack. `opening` is true from Open until the show
		/// promise settles, and closeRequested holds a close or dispose that arrived during that
		/// time. overlayBelow is set only for popups that keep the stack; it records each overlay
		/// element's visibility when the popup opened.
		/// </summary>
		private class OpenedWindow
		{
			public WindowBase window;
			public Action setInitData;
			public bool opening;
			public bool closeRequested;
			public Dictionary<IWindowsOverlay.IElement, bool> overlayBelow;
		}

		private readonly List<OpenedWindow> stack = new List<OpenedWindow>();

		private readonly StatefulEventInt<bool> anyWindowOpened = StatefulEventInt.Create(false);
		private readonly StatefulEventInt<bool> sceneVisibleUnderInterface = StatefulEventInt.Create(true);
		private readonly DragAndDropManager<DragAndDropIntention> dragAndDropManager = new DragAndDropManager<DragAndDropIntention>();

		private WindowsOverlay overlay;

		public IStatefulEvent<bool> AnyWindowOpened => anyWindowOpened;
		public IStatefulEvent<bool> SceneVisibleUnderInterface => sceneVisibleUnderInterface;
		public IDragAndDropManager<DragAndDropIntention> DragAndDropManager => dragAndDropManager;
		public IWindowsOverlay Overlay => overlay;

		public IWindowsManager Init()
		{
			// The overlay is looked up first on this object, then among children, including
			// inactive ones. Init must run before any Show or HideAll, since both use the overlay.
			overlay = GetComponent<WindowsOverlay>();
			if (overlay == null)
			{
				overlay = GetComponentInChildren<WindowsOverlay>(true);
			}

			overlay.MainMenuButton.OnClick += OnMainMenuButtonClick;
			return this;
		}

		private void Update()
		{
			dragAndDropManager.Update();
		}

		public void ShowTeams() => Show<Windows.Teams, DTS.WindowInit.Teams>(new DTS.WindowInit.Teams());

		public void ShowUsers() => Show<Windows.Users, DTS.WindowInit.Users>(new DTS.WindowInit.Users());

		public void ShowTeammates(Guid teamId) =>
			Show<Windows.Teammates, DTS.WindowInit.Teammates>(new DTS.WindowInit.Teammates { teamId = teamId });

		public void ShowTeamPicker(Guid userId) =>
			Show<Windows.MoveUserToTeam, DTS.WindowInit.MoveUserToTeam>(new DTS.WindowInit.MoveUserToTeam { userId = userId });

		public void ShowTeamPicker(Guid[] userIds) =>
			Show<Windows.MoveUserToTeam, DTS.WindowInit.MoveUserToTeam>(new DTS.WindowInit.MoveUserToTeam { userIds = userIds });

		public void ShowDocuments(bool myDocumentsOnly) =>
			Show<Windows.Documents, DTS.WindowInit.Documents>(new DTS.WindowInit.Documents
			{
				filter = myDocumentsOnly ? DTS.WindowInit.Documents.Filter.MyDocumentsOnly : DTS.WindowInit.Documents.Filter.All
			});

		public void ShowTeamDeleteConfirmation(Guid teamIdToDelete, LocalizationKey confirmationMessage) =>
			ShowDeleteConfirmation(DTS.WindowInit.DeleteConfirmation.Mode.Team, teamIdToDelete, confirmationMessage);

		public void ShowUserDeleteConfirmation(Guid userIdToDelete, LocalizationKey confirmationMessage) =>
			ShowDeleteConfirmation(DTS.WindowInit.DeleteConfirmation.Mode.User, userIdToDelete, confirmationMessage);

		public void ShowDocumentDeleteConfirmation(Guid documentIdToDelete, LocalizationKey confirmationMessage) =>
			ShowDeleteConfirmation(DTS.WindowInit.DeleteConfirmation.Mode.Document, documentIdToDelete, confirmationMessage);

		private void ShowDeleteConfirmation(DTS.WindowInit.DeleteConfirmation.Mode mode, Guid entityIdToDelete, LocalizationKey confirmationMessage) =>
			Show<Windows.DeleteConfirmation, DTS.WindowInit.DeleteConfirmation>(new DTS.WindowInit.DeleteConfirmation
			{
				mode = mode,
				entityIdToDelete = entityIdToDelete,
				confirmationMessage = confirmationMessage
			});

		public void HideAll()
		{
			for (int i = stack.Count - 1; i >= 0; i--)
			{
				var opened = stack[i];
				stack.RemoveAt(i);
				Dispose(opened);
			}

			overlay.HideAll();
			RefreshStates();
		}

		/// <summary>A legacy form that went away may have hidden the overlay over the windows: the visible windows set it up again.</summary>
		public void HandleHidingLegacyGuiForm()
		{
			if (stack.Count > 0 && !OverlayElements.Any(IsVisible))
			{
				ReopenVisibleWindows();
			}
		}

		private void Show<TWindow, TInitData>(TInitData initData) where TWindow : WindowBase<TInitData>
		{
			var window = Root.Root.LocalResources.GetInstance<TWindow>(transform, false);
			if (window == null)
			{
				return;
			}

			if (window.CurrentWindowState == WindowState.Invalid)
			{
				// an inactive view wakes on activation
				window.gameObject.SetActive(true);
			}

			// Each opening gets a new id, which is passed along with the init data.
			Guid instanceId = Guid.NewGuid();
			// The init data is applied in Open, so reopening the same window applies it again with
			// the same instance id.
			var opened = new OpenedWindow { window = window, setInitData = () => window.SetInitData(initData, instanceId) };
			// Added for every shown window; Dispose removes it.
			window.OnCloseCommand += Close;

			if (window.ClearPreviousStackOnOpen)
			{
				for (int i = stack.Count - 1; i >= 0; i--)
				{
					var previous = stack[i];
					stack.RemoveAt(i);
					Dispose(previous);
				}
			}
			else if (window.WindowType == WindowType.Popup)
			{
				// The snapshot is taken before the popup sets up its widgets and is restored when
				// the popup closes.
				opened.overlayBelow = OverlayElements.ToDictionary(x => x, IsVisible);
				if (stack.Count > 0)
				{
					Unfocus(stack[stack.Count - 1].window);
				}
			}
			else
			{
				foreach (var below in stack)
				{
					Hide(below.window);
				}
			}

			stack.Add(opened);
			// A non-popup window starts from an empty overlay, while a popup adds to the overlay
			// under it.
			if (window.WindowType != WindowType.Popup)
			{
				overlay.HideAll();
			}

			Open(opened);
			RefreshStates();
		}

		private void Open(OpenedWindow opened)
		{
			var window = opened.window;
			opened.opening = true;
			if (window.WindowType == WindowType.Fullscreen)
			{
				overlay.MainMenuButton.SetVisible(true);
				overlay.SearchByTextInputField.SetVisible(true);
				overlay.ServerConnectionStateWidgetBottomCenter.SetVisible(true);
			}

			opened.setInitData();
			// Always runs whether showing succeeded or failed.
			window.SetVisible(true).Always(() =>
			{
				opened.opening = false;
				// Handles a close that was put off. If the window is still on the stack, Close
				// removes it and restores the state below. If Dispose already took it off, the
				// window is only hidden and destroyed.
				if (opened.closeRequested)
				{
					opened.closeRequested = false;
					if (stack.Contains(opened))
					{
						Close(window);
					}
					else
					{
						Dispose(opened);
					}
				}
				else if (stack.Count > 0 && stack[stack.Count - 1] == opened)
				{
					Focus(window);
				}
			});
		}

		private void Close(WindowBase window)
		{
			int index = stack.FindIndex(x => x.window == window);
			if (index < 0)
			{
				return;
			}

			var opened = stack[index];
			if (opened.opening)
			{
				// closed from its own opening: it goes once it has been shown
				opened.closeRequested = true;
				return;
			}

			// Closing a window below the top leaves the top window and the overlay untouched.
			bool wasTop = index == stack.Count - 1;
			stack.RemoveAt(index);
			Dispose(opened);

			if (wasTop && opened.overlayBelow != null)
			{
				// a popup leaves the overlay as it found it and gives the focus back
				foreach (var element in opened.overlayBelow)
				{
					if (IsVisible(element.Key) != element.Value)
					{
						element.Key.SetVisible(element.Value);
					}
				}

				if (stack.Count > 0)
				{
					Focus(stack[stack.Count - 1].window);
				}
			}
			else if (wasTop)
			{
				// When a non-popup top window closes, the windows now in view open again and set
				// up the overlay anew.
				ReopenVisibleWindows();
			}

			RefreshStates();
		}

		/// <summary>Opens again, from the bottom up, the windows that are visible now: the top one and those under popups.</summary>
		private void ReopenVisibleWindows()
		{
			if (stack.Count == 0)
			{
				// the last window went by itself: the legacy document form under the windows keeps the main-menu button
				foreach (var element in OverlayElements.Where(x => x != overlay.MainMenuButton))
				{
					element.SetVisible(false);
				}

				return;
			}

			// The overlay is emptied before the windows add their widgets back.
			overlay.HideAll();
			for (int i = VisibleFrom(); i < stack.Count; i++)
			{
				var opened = stack[i];
				// A window that is still opening sets up its own overlay.
				if (opened.opening)
				{
					continue;
				}

				// Each window is hidden and then opened again. The check skips windows that were
				// closed or destroyed while hiding.
				Hide(opened.window).Always(() =>
				{
					if (stack.Contains(opened) && opened.window != null)
					{
						Open(opened);
					}
				});
			}
		}

		private void Dispose(OpenedWindow opened)
		{
			var window = opened.window;
			// Removed first, so a close command during hiding no longer reaches Close.
			window.OnCloseCommand -= Close;
			if (opened.opening)
			{
				// Destroying waits for the show to settle; Open's callback then calls Dispose
				// again.
				opened.closeRequested = true;
				return;
			}

			Hide(window).Always(() =>
			{
				// False once Unity has already destroyed the window.
				if (window != null)
				{
					Destroy(window.gameObject);
				}
			});
		}

		private static IPromise Hide(WindowBase window)
		{
			Unfocus(window);
			var state = window.CurrentWindowState;
			// A window that is not shown resolves at once, with no hide transition.
			return state == WindowState.Showed || state == WindowState.Unfocused
				? window.SetVisible(false)
				: Deferred.Resolved();
		}

		private static void Focus(WindowBase window)
		{
			var state = window.CurrentWindowState;
			if (state == WindowState.Showed || state == WindowState.Unfocused)
			{
				window.ProcessFocusChange(true);
			}
		}

		private static void Unfocus(WindowBase window)
		{
			if (window.CurrentWindowState == WindowState.Focused)
			{
				window.ProcessFocusChange(false);
			}
		}

		/// <summary>The lowest visible window: the top one that is not a popup (popups leave what is under them in view).</summary>
		private int VisibleFrom()
		{
			for (int i = stack.Count - 1; i >= 0; i--)
			{
				if (stack[i].window.WindowType != WindowType.Popup)
				{
					return i;
				}
			}

			// When every window is a popup, all of them are in view.
			return 0;
		}

		private void RefreshStates()
		{
			anyWindowOpened.Set(stack.Count > 0);
			bool fullscreenVisible = false;
			for (int i = VisibleFrom(); i < stack.Count; i++)
			{
				fullscreenVisible |= stack[i].window.WindowType == WindowType.Fullscreen;
			}

			// The scene shows under the interface unless a fullscreen window is among those in
			// view.
			sceneVisibleUnderInterface.Set(!fullscreenVisible);
		}

		/// <summary>
		/// `x is Component` drops elements that are not components. Unity's `!= null` drops
		/// unassigned or destroyed ones.
		/// </summary>
		private IEnumerable<IWindowsOverlay.IElement> OverlayElements => AllOverlayElements.Where(x => x is Component component && component != null);

		private IEnumerable<IWindowsOverlay.IElement> AllOverlayElements
		{
			get
			{
				yield return overlay.ServerConnectionStateWidgetForMainMenu;
				yield return overlay.ServerConnectionStateWidgetBottomCenter;
				yield return overlay.ServerConnectionStateWidgetBottomRight;
				yield return overlay.MainMenuButton;
				yield return overlay.CreateNewDocumentButton;
				yield return overlay.SearchByTextInputField;
				yield return overlay.CollectionStyleSwitcher;
				yield return overlay.CancelButtonBottomCenter;
				yield return overlay.DeleteWidgetBottomCenter;
				yield return overlay.SelectMoveWidgetBottomCenter;
				yield return overlay.MoveSelectedButtonBottomCenter;
				yield return overlay.CancelMoveButtonBottomCenter;
				yield return overlay.DeleteButtonBottomRight;
				yield return overlay.DeleteButtonCollectionHeaderListLayout;
				yield return overlay.ExternalRendererJobTypeSwitcher;
			}
		}

		private static bool IsVisible(IWindowsOverlay.IElement element) =>
			element is Component component && component != null && component.gameObject.activeSelf;

		private void OnMainMenuButtonClick()
		{
			// with no window open the legacy document form answers this button
			if (anyWindowOpened.Value)
			{
				IxvoNo.Core.Core.Scenario.ShowMainMenu();
			}
		}
	}
}
