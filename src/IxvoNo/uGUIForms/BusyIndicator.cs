/*
 * Shows a busy overlay whose visibility is recomputed every frame from the busy-state aggregator's
 * progress and the server connection state. Initialize builds a lower-center text label with a
 * busy animation nested inside it and caches the aggregator. Initialize must run before the first
 * Update, because Update dereferences the aggregator and the label. ConvertToRetryButton turns the
 * same label into a tappable retry prompt. Tapping it restores the busy look and calls the
 * supplied retry action.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Core;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.Root;
using IxvoNo.RootInterfaces;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using TMPro;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	[ResourcesPath("UI/Forms/BusyIndicator")]
	public class BusyIndicator : Base
	{
		public override UILayers myUILayer => UILayers.BusyIndicator;
		
		public override bool IgnoreHideAllForms => true;

		private IBusyStatesAggregator busyStatesAggregator;
		private TextLabel numberLabel;
		private BusyAnimation busyAnimation;
		private Action onNumberButtonClick;
		private bool isRetryButton;
		
		public IPromise Initialize()
		{
			numberLabel = AddTextLabel(transform, Anchor.LowerCenter);
			// The lambda reads onNumberButtonClick when the click happens, so clicks do nothing
			// until ConvertToRetryButton assigns a handler.
			numberLabel.Initialize(() => onNumberButtonClick?.Invoke());
			numberLabel.SetLabelEmpty();
			numberLabel.LabelText.alignment = TextAlignmentOptions.Center;
			var rect = numberLabel.GetComponent<RectTransform>();
			busyAnimation = InstantiateControl<BusyAnimation>(rect, Anchor.MiddleCenter);
			busyAnimation.SetActive(true);
			busyStatesAggregator = Core_old.GetBusyStatesAggregator();
			return new Deferred().Resolve();
		}

		void Update()
		{
			var progress = busyStatesAggregator.GetBusyProgress();
			bool isConnected = Root.Root.ServerConnector.State.Value == ConnectionState.ConnectionEstablished || Root.Root.ServerConnector.State.Value == ConnectionState.Authorized;
			// While disconnected nothing is shown. Retry mode keeps the form visible even without
			// a progress value; for example, connected with no retry and a null progress hides it.
			bool showIndicator = isConnected && (isRetryButton || progress.HasValue);
			bool showRetryButton = isConnected && isRetryButton;
			if (showIndicator)
			{
				if (showRetryButton)
				{
					// Retry mode needs input, so Show runs only while the form is hidden or
					// non-interactable. This way each branch acts once per state change rather
					// than every frame.
					if (!ShowHideController.IsShown || !ShowHideController.IsInteractable)
						Show();
				}
				else
				{
					if (!ShowHideController.IsShown || ShowHideController.IsInteractable)
					{
						ShowButNoInteraction();
					}
				}
			}
			else
			{
				if (ShowHideController.IsShown)
					Hide();
			}
			
			// This also runs in retry mode. For example, a progress value of 0.25 formats with
			// "{0:P1}" as a percentage with one decimal.
			if (progress.HasValue)
			{
				numberLabel.SetLabel("{0:P1}", progress.Value);
			}
		}

		public void ConvertToRetryButton(Action onRetry)
		{
			isRetryButton = true;
			busyAnimation.SetActive(false);
			numberLabel.SetLabel(LocalizationKey.TAP_TO_RETRY);
			onNumberButtonClick = () =>
			{
				isRetryButton = false;
				busyAnimation.SetActive(true);
				numberLabel.SetLabelEmpty();
				// The handler clears itself, so a second tap does nothing until the next
				// conversion.
				onNumberButtonClick = null;
				onRetry?.Invoke();
			};
		}
	}
}
