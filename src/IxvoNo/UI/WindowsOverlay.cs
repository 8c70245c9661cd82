/*
 * Holds the overlay widgets shared by all windows and hands each one out through a narrower
 * IWindowsOverlay interface type. Windows use these properties to show widgets and subscribe to
 * their clicks, as the delete confirmation window does with the bottom-center cancel button.
 * HideAll walks a fixed list of all fifteen widget fields, skips any that are unassigned and hides
 * the rest. It returns one promise built from the individual hide promises.
 */
using System.Collections.Generic;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.UI.Elements;
using UnityEngine;
using UnityEngine.Pool;
using UnityTools.Runtime.Promises;

namespace IxvoNo.UI
{
	/// <summary>
	/// All widget references are serialized fields set on the component; the class makes no widgets
	/// of its own.
	/// </summary>
	public class WindowsOverlay : MonoBehaviour, IWindowsOverlay
	{
		[SerializeField]
		private ServerConnectionStateWidget serverConnectionStateWidgetForMainMenu;

		[SerializeField]
		private ServerConnectionStateWidget serverConnectionStateWidgetBottomCenter;

		[SerializeField]
		private ServerConnectionStateWidget serverConnectionStateWidgetBottomRight;

		[SerializeField]
		private ButtonSimple mainMenuButton;

		[SerializeField]
		private ButtonSimple createNewDocumentButton;

		[SerializeField]
		private SearchByTextInputField searchByTextInputField;

		[SerializeField]
		private CollectionStyleSwitcher collectionStyleSwitcher;

		[SerializeField]
		private ButtonSimple cancelButtonBottomCenter;

		[SerializeField]
		private DeleteWidget deleteWidgetBottomCenter;

		[SerializeField]
		private ButtonToggle selectMoveWidgetBottomCenter;

		[SerializeField]
		private ButtonSimple moveSelectedButtonBottomCenter;

		[SerializeField]
		private ButtonSimple cancelMoveButtonBottomCenter;

		[SerializeField]
		private ButtonSimple deleteButtonBottomRight;

		[SerializeField]
		private ButtonSimple deleteButtonCollectionHeaderListLayout;

		[SerializeField]
		private ExternalRendererJobTypeSwitcher externalRendererJobTypeSwitcher;

		/// <summary>
		/// Each property returns the same object that AllElements yields. A widget a window is
		/// holding is therefore the one HideAll hides.
		/// </summary>
		public IWindowsOverlay.IServerConnectionStateWidget ServerConnectionStateWidgetForMainMenu => serverConnectionStateWidgetForMainMenu;

		public IWindowsOverlay.IServerConnectionStateWidget ServerConnectionStateWidgetBottomCenter => serverConnectionStateWidgetBottomCenter;

		public IWindowsOverlay.IServerConnectionStateWidget ServerConnectionStateWidgetBottomRight => serverConnectionStateWidgetBottomRight;

		public IWindowsOverlay.IButton MainMenuButton => mainMenuButton;

		public IWindowsOverlay.IButton CreateNewDocumentButton => createNewDocumentButton;

		public IWindowsOverlay.ISearchByTextInputField SearchByTextInputField => searchByTextInputField;

		public IWindowsOverlay.IEnumSwitcher<CollectionStyle> CollectionStyleSwitcher => collectionStyleSwitcher;

		public IWindowsOverlay.IButton CancelButtonBottomCenter => cancelButtonBottomCenter;

		public IWindowsOverlay.IToggle DeleteWidgetBottomCenter => deleteWidgetBottomCenter;

		public IWindowsOverlay.IToggle SelectMoveWidgetBottomCenter => selectMoveWidgetBottomCenter;

		public IWindowsOverlay.IButton MoveSelectedButtonBottomCenter => moveSelectedButtonBottomCenter;

		public IWindowsOverlay.IButton CancelMoveButtonBottomCenter => cancelMoveButtonBottomCenter;

		public IWindowsOverlay.IButton DeleteButtonBottomRight => deleteButtonBottomRight;

		public IWindowsOverlay.IButton DeleteButtonCollectionHeaderListLayout => deleteButtonCollectionHeaderListLayout;

		public IWindowsOverlay.IEnumSwitcher<ExternalRendererJobType> ExternalRendererJobTypeSwitcher => externalRendererJobTypeSwitcher;

		public IPromise HideAll()
		{
			// The list is borrowed from Unity's CollectionPool and goes back to the pool when the
			// using block exits, right after Deferred.All has been called with it.
			using (CollectionPool<List<IPromise>, IPromise>.Get(out var promises))
			{
				foreach (var element in AllElements)
				{
					// Unassigned or destroyed references compare equal to null through Unity's
					// equality operator, so they add no promise.
					if (element != null)
					{
						promises.Add(element.SetVisible(false));
					}
				}

				return Deferred.All(promises);
			}
		}

		/// <summary>
		/// Lists every widget field in declaration order. A new widget field must also be yielded
		/// here, or HideAll will not hide it.
		/// </summary>
		private IEnumerable<ElementBase> AllElements
		{
			get
			{
				yield return serverConnectionStateWidgetForMainMenu;
				yield return serverConnectionStateWidgetBottomCenter;
				yield return serverConnectionStateWidgetBottomRight;
				yield return mainMenuButton;
				yield return createNewDocumentButton;
				yield return searchByTextInputField;
				yield return collectionStyleSwitcher;
				yield return cancelButtonBottomCenter;
				yield return deleteWidgetBottomCenter;
				yield return selectMoveWidgetBottomCenter;
				yield return moveSelectedButtonBottomCenter;
				yield return cancelMoveButtonBottomCenter;
				yield return deleteButtonBottomRight;
				yield return deleteButtonCollectionHeaderListLayout;
				yield return externalRendererJobTypeSwitcher;
			}
		}
	}
}
