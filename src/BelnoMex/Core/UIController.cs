using System;
using System.Collections.Generic;
using BelnoMex.UI.WindowParts;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.Core
{
	/// <summary>
	/// The front-end of the BelnoMex windows (popups such as OptionsListPopup): one window at a time, shown over the forms.
	/// A window's view is loaded by its type the first time (Root.LocalResources), placed under the windows' own canvas and
	/// then kept, hidden, for the next time.
	/// </summary>
	public static class UIController
	{
		private const string WindowsRootName = "BelnoMex.UI.Windows";

		private static readonly Dictionary<Type, BaseWindowPart> windows = new Dictionary<Type, BaseWindowPart>();
		private static readonly List<BaseWindowPart> shownWindows = new List<BaseWindowPart>();
		private static RectTransform windowsRoot;

		/// <summary>Hides the window shown now, shows the window of type T and hands it to onShown to be filled in.</summary>
		public static void Show<T>(Action<T> onShown) where T : BaseWindowPart
		{
			// Only one window is shown at a time, so whatever is up is released and hidden before
			// the new one is shown.
			HideAll();

			T window = GetWindow<T>();
			// When no view could be loaded for T, nothing is shown and onShown is not called.
			if (window == null) return;

			// The last sibling draws on top of any other window under the same root.
			window.transform.SetAsLastSibling();
			shownWindows.Add(window);
			window.Show();

			onShown?.Invoke(window);
		}

		/// <summary>Gives back and hides every window shown; their subscribers are let go and nothing is reported to them.</summary>
		public static void HideAll()
		{
			if (shownWindows.Count == 0) return;

			// The list is copied and cleared first, so anything Release or Hide triggers (such as
			// a new Show) finds no shown window and cannot change the list being walked.
			var hiding = new List<BaseWindowPart>(shownWindows);
			shownWindows.Clear();

			foreach (BaseWindowPart window in hiding)
			{
				// Windows destroyed since they were shown fail Unity's null test and are skipped.
				if (!window) continue;

				window.Release();
				window.Hide();
			}
		}

		private static T GetWindow<T>() where T : BaseWindowPart
		{
			// A cached view that Unity has destroyed fails this test and is loaded again.
			if (windows.TryGetValue(typeof(T), out BaseWindowPart existing) && existing)
				return (T)existing;

			T window = IxvoNo.Root.Root.LocalResources.GetInstance<T>(GetWindowsRoot(), false);
			if (window == null)
			{
				// This drops a stale, destroyed entry, so the cache only holds live views.
				windows.Remove(typeof(T));
				return null;
			}

			windows[typeof(T)] = window;
			return window;
		}

		/// <summary>The canvas the windows are placed under, above the forms (the popup windows' layer).</summary>
		private static RectTransform GetWindowsRoot()
		{
			if (windowsRoot) return windowsRoot;

			var rootObject = new GameObject(WindowsRootName, typeof(RectTransform));

			var canvas = rootObject.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// This canvas sits five sorting orders below UILayers.PopupWindows.
			canvas.sortingOrder = (int)UILayers.PopupWindows - 5;

			IxvoNo.uGUIForms.Base.AddCanvasScaler(rootObject);

			rootObject.AddComponent<GraphicRaycaster>();

			windowsRoot = (RectTransform)rootObject.transform;
			return windowsRoot;
		}
	}
}
