/*
 * Shows one marker for an existing document's availability state (offline, online only or pending
 * changes) and updates it as the state changes. The subscription is redone on every init and
 * removed on destroy.
 */
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class StateIndicator : Extension
	{
		[SerializeField] private ElementBase availableOnlineOnlyMarker;
		[SerializeField] private ElementBase hasPendingChangesMarker;
		[SerializeField] private ElementBase availableOfflineMarker;

		private IStatefulEvent<DocumentAvailability> documentAvailability;

		protected override void OnRootInit()
		{
			// Removes the previous document's handler so that a re-init with another document does
			// not leave two subscriptions.
			Unsubscribe();

			if (InfoRoot.InitData.existing.HasValue)
			{
				var documentId = InfoRoot.InitData.existing.Value.documentId;
				this.documentAvailability = Scenario.GetDocumentAvailability(documentId);
				this.documentAvailability.OnValueChanged += OnDocumentAvailabilityChanged;

				// Draws the current value now rather than waiting for a change.
				OnDocumentAvailabilityChanged(this.documentAvailability.Value);
			}
			else
			{
				// Without an existing document the enum's zero value is used, so a marker shows
				// only if its state is that value.
				OnDocumentAvailabilityChanged(default(DocumentAvailability));
			}

		}

		private void OnDestroy()
		{
			Unsubscribe();
		}

		private void Unsubscribe()
		{
			if (this.documentAvailability != null)
			{
				this.documentAvailability.OnValueChanged -= OnDocumentAvailabilityChanged;
				this.documentAvailability = null;
			}
		}

		private void OnDocumentAvailabilityChanged(DocumentAvailability documentAvailability)
		{
			// Each marker matches one value, so at most one is visible.
			availableOfflineMarker.SetVisible(documentAvailability == DocumentAvailability.AvailableOffline);
			availableOnlineOnlyMarker.SetVisible(documentAvailability == DocumentAvailability.AvailableOnlineOnly);
			hasPendingChangesMarker.SetVisible(documentAvailability == DocumentAvailability.HasPendingChanges);
		}
	}
}
