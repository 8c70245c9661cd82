/*
 * A popup that asks which of two teams should survive a merge. It shows one button per team, and
 * each button is labelled with that team's name once the lookup resolves. Pressing a button merges
 * the other team into that team, then reports the outcome through the caller's onCompleted
 * together with the button's callbacks. The overlay's shared cancel button calls the same
 * onCompleted with NoError and default callbacks, and it is unsubscribed when the popup is
 * destroyed.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.Core;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	public class MergeTeams : MessageBase
	{
		private Action<ServerError, ButtonProcessResultCallbacks> onCompleted = null;

		public IPromise Initialize(Guid team1Id, Guid team2Id, Action<ServerError, ButtonProcessResultCallbacks> onCompleted)
		{
			base.Initialize(LocalizationKey.LC_MERGE_TEAMS_ASK, null);

			this.onCompleted = onCompleted;

			var team1button = InstantiateControl<CenteredButton>(Layout.panel.transform);
			// Pressing this button keeps team1 as the main team and merges team2 into it; the
			// second button does the reverse.
			team1button.Initialize(callbacks => {
				MergeAndComplete(team1Id, team2Id).Done(error => onCompleted(error, callbacks));
			});
			// The label is filled in asynchronously, so the button can appear before it has a
			// name.
			Root.Root.Data.Teams.Get(team1Id).Done(team1 => {
				team1button.SetLabel(team1.name);
			});

			var team2button = InstantiateControl<CenteredButton>(Layout.panel.transform);
			team2button.Initialize(callbacks => {
				MergeAndComplete(team2Id, team1Id).Done(error => onCompleted(error, callbacks));
			});
			Root.Root.Data.Teams.Get(team2Id).Done(team2 => {
				team2button.SetLabel(team2.name);
			});

			Core.Core.WindowsManager.Overlay.CancelButtonBottomCenter.SetVisible(true);
			// Removing the handler before adding it keeps a single subscription if Initialize runs
			// twice on one instance.
			Core.Core.WindowsManager.Overlay.CancelButtonBottomCenter.OnClick -= OnCancelButtonClick;
			Core.Core.WindowsManager.Overlay.CancelButtonBottomCenter.OnClick += OnCancelButtonClick;

			return new Deferred().Resolve();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Core.Core.WindowsManager.Overlay.CancelButtonBottomCenter.OnClick -= OnCancelButtonClick;
		}

		private void OnCancelButtonClick()
		{
			onCompleted(ServerError.NoError, default);
		}

		/// <summary>
		/// Any merge failure is turned into UnspecifiedError and the exception is dropped, so the
		/// returned promise always resolves rather than failing.
		/// </summary>
		private IPromise<ServerError> MergeAndComplete(Guid teamMain, Guid teamDonor)
		{
			var result = Deferred<ServerError>.GetFromPool();
			Root.Root.Data.Teams
				.MergeTeams(teamMain, teamDonor)
				.Done(() => result.Resolve(ServerError.NoError))
				.Fail(ex => result.Resolve(ServerError.UnspecifiedError));
			return result;
		}
	}
}
