/*
 * Shows a confirmation window for deleting one team, user or document, picked by initData.mode. On
 * opening it shows the info panel for that kind, hides the other two, marks the shown panel for
 * deletion and fills the message with the entity's cached display name or a serialized fallback.
 * Confirm runs the matching Scenario delete, reports any failure except cancellation, and closes
 * the window once the promise settles. While the window shows data it listens to the overlay's
 * shared bottom-center cancel button, and it stops listening when the window starts disappearing.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.WindowInit;
using IxvoNo.UI.Elements;
using IxvoNo.UI.Elements.CompositionSystem.DocumentInfo;
using IxvoNo.UI.Elements.CompositionSystem.TeamInfo;
using IxvoNo.UI.Elements.CompositionSystem.UserInfo;
using UnityEngine;
using UnityTools.Runtime.Promises;
using DeleteConfirmationInitData = IxvoNo.DTS.WindowInit.DeleteConfirmation;

namespace IxvoNo.UI.Windows
{
	public class DeleteConfirmation : WindowBase<DeleteConfirmationInitData>
	{
		[SerializeField]
		private TextLocalizator confirmationText;


		[SerializeField]
		private ButtonSimple confirmButton;

		[SerializeField]
		private Transform infoRootsParent;

		[SerializeField]
		private string fallbackDeletingEntityDisplayName;

		[SerializeField]
		private Elements.CompositionSystem.TeamInfo.InfoRoot teamInfoRootPrefab;

		[SerializeField]
		private Elements.CompositionSystem.UserInfo.InfoRoot userInfoRootPrefab;

		[SerializeField]
		private Elements.CompositionSystem.DocumentInfo.InfoRoot documentInfoRootPrefab;

		/// <summary>
		/// Panel instances are created on first use and kept afterwards, so opening the window
		/// again in another mode reuses or hides them rather than recreating them.
		/// </summary>
		private Elements.CompositionSystem.TeamInfo.InfoRoot teamInfoRootInstance;
		private Elements.CompositionSystem.UserInfo.InfoRoot userInfoRootInstance;
		private Elements.CompositionSystem.DocumentInfo.InfoRoot documentInfoRootInstance;

		protected override void OnWindowStateChanged(WindowState newWindowState)
		{
			base.OnWindowStateChanged(newWindowState);
			switch (newWindowState)
			{
				case WindowState.Initializing:
					// Only the handler is attached here; the entity id and mode are read from
					// initData when the button is clicked, not now.
					confirmButton.OnClick += OnConfirmButtonClicked;
					break;
				case WindowState.Opening:
					// For a valid mode exactly one of these three flags is true. With mode User,
					// the user panel is created or shown, and team or document panels made by
					// earlier openings are hidden. An unknown mode hides all three before the
					// switch below throws.
					UpdateState(teamInfoRootPrefab, ref teamInfoRootInstance, initData.mode == DeleteConfirmationInitData.Mode.Team);
					UpdateState(userInfoRootPrefab, ref userInfoRootInstance, initData.mode == DeleteConfirmationInitData.Mode.User);
					UpdateState(documentInfoRootPrefab, ref documentInfoRootInstance, initData.mode == DeleteConfirmationInitData.Mode.Document);
					// Stays false when no cache lookup succeeds, so the message falls back to
					// fallbackDeletingEntityDisplayName after the switch.
					var deletingEntityNameWasFound = false;
					switch (initData.mode)
					{
						case DeleteConfirmationInitData.Mode.Team:
							teamInfoRootInstance.InitExisting(initData.entityIdToDelete, false);
							teamInfoRootInstance.SetMarkedForDeletion(true);
							// The full Team is tried first and TeamSummary only if that misses;
							// both TryGetTeamFromCache calls take the same id and differ only in
							// the out type.
							if (Scenario.TryGetTeamFromCache(initData.entityIdToDelete, out Team team))
							{
								confirmationText.Init(initData.confirmationMessage, team.displayName);
								deletingEntityNameWasFound = true;
							}
							else if (Scenario.TryGetTeamFromCache(initData.entityIdToDelete, out TeamSummary teamSummary))
							{
								confirmationText.Init(initData.confirmationMessage, teamSummary.displayName);
								deletingEntityNameWasFound = true;
							}

							break;
						case DeleteConfirmationInitData.Mode.User:
							userInfoRootInstance.InitExisting(initData.entityIdToDelete, false);
							userInfoRootInstance.SetMarkedForDeletion(true);
							if (Scenario.TryGetUserFromCache(initData.entityIdToDelete, out User user))
							{
								confirmationText.Init(initData.confirmationMessage, user.displayName);
								deletingEntityNameWasFound = true;
							}
							else if (Scenario.TryGetUserFromCache(initData.entityIdToDelete, out UserSummary userSummary))
							{
								confirmationText.Init(initData.confirmationMessage, userSummary.displayName);
								deletingEntityNameWasFound = true;
							}

							break;
						case DeleteConfirmationInitData.Mode.Document:
							documentInfoRootInstance.InitExisting(initData.entityIdToDelete, false);
							documentInfoRootInstance.SetMarkedForDeletion(true);
							// Documents have a single lookup, which finds the name through a
							// document revision cached under the document id.
							if (Scenario.TryGetDocumentRevisionByDocumentIdFromCache(initData.entityIdToDelete, out var documentRevision))
							{
								confirmationText.Init(initData.confirmationMessage, documentRevision.documentName);
								deletingEntityNameWasFound = true;
							}

							break;
						default:
							throw new InvalidOperationException($"Invalid DeleteConfirmation mode: {initData.mode}");
					}

					if (!deletingEntityNameWasFound)
					{
						confirmationText.Init(initData.confirmationMessage, fallbackDeletingEntityDisplayName);
					}

					break;
				case WindowState.ShowData:
					// The cancel button belongs to the overlay shared by all windows, so this
					// handler is removed again in Disappearing; otherwise later clicks would still
					// reach this window.
					Overlay.CancelButtonBottomCenter.SetVisible(true);
					Overlay.CancelButtonBottomCenter.OnClick += OnCancelButtonClicked;
					break;
				case WindowState.Disappearing:
					Overlay.CancelButtonBottomCenter.OnClick -= OnCancelButtonClicked;
					break;
			}
		}

		/// <summary>
		/// Instantiates the prefab under infoRootsParent only when it is needed and no instance
		/// exists yet. It never destroys an instance; hiding just calls SetVisible(false), and an
		/// instance that was never created is left null.
		/// </summary>
		private void UpdateState<T>(T prefab, ref T instance, bool shouldBeVisible) where T : ElementBase
		{
			if (shouldBeVisible)
			{
				if (instance == null)
				{
					instance = Instantiate(prefab, infoRootsParent);
				}

				instance.SetVisible(true);
			}
			else
			{
				if (instance != null)
				{
					instance.SetVisible(false);
				}
			}
		}

		private void OnConfirmButtonClicked()
		{
			IPromise deleteResultPromise;
			switch (initData.mode)
			{
				case DeleteConfirmationInitData.Mode.Team:
					deleteResultPromise = Scenario.DeleteTeam(initData.entityIdToDelete);
					break;
				case DeleteConfirmationInitData.Mode.User:
					deleteResultPromise = Scenario.DeleteUser(initData.entityIdToDelete);
					break;
				case DeleteConfirmationInitData.Mode.Document:
					deleteResultPromise = Scenario.DeleteDocument(initData.entityIdToDelete);
					break;
				default:
					throw new InvalidOperationException($"Invalid DeleteConfirmation mode: {initData.mode}");
			}

			// The failure handler is attached before Always, so a failed delete both reaches
			// Scenario.HandleException and closes the window; a successful delete only closes it.
			NotifyAboutResult(deleteResultPromise);
			deleteResultPromise.Always(CloseThisWindow);
		}

		private void OnCancelButtonClicked()
		{
			// Builds an already rejected promise carrying OperationCanceledException so that
			// cancel takes the same reporting path as confirm. NotifyAboutResult drops that
			// exception, so nothing is reported, and the window closes at once without waiting.
			NotifyAboutResult(Deferred.Rejected(new OperationCanceledException()));
			CloseThisWindow();
		}

		/// <summary>
		/// Adds a Fail callback. Every exception except OperationCanceledException, including
		/// failures from Scenario deletes, is passed to Scenario.HandleException.
		/// </summary>
		private void NotifyAboutResult(IPromise deleteResultPromise)
		{
			deleteResultPromise.Fail(ex =>
			{
				if (ex is OperationCanceledException)
				{
					// ignore user initiated cancel
					return;
				}

				Scenario.HandleException(ex);
			});
		}
	}
}
