/*
 * Greys out a document entry when it cannot be opened. For an existing document it listens to that
 * document's availability and to the connection state. On any change it asks
 * Documents.CanOpenDocument whether the two values together allow opening, and the answer toggles
 * the unavailable marker and the drag button's interactable flag.
 */
using IxvoNo.FenleLin.Helpers;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.StatefulEvent;
using IxvoNo.uGUIForms.Overrides;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class AvailabilitySwitcher : Extension
	{
		[SerializeField] private ButtonDraggable documentButton;
		[SerializeField] private ElementBase unavailableMarker;

		private IStatefulEvent<DocumentAvailability> documentAvailability;
		private IStatefulEvent<ConnectionState> connectionState;

		protected override void OnRootInit()
		{
			// Drops the previous document's handlers first, because the root can be re-initialized
			// with another document and the old subscriptions would keep firing.
			Unsubscribe();

			if (InfoRoot.InitData.existing.HasValue)
			{
				var documentId = InfoRoot.InitData.existing.Value.documentId;
				this.documentAvailability = Scenario.GetDocumentAvailability(documentId);
				this.documentAvailability.OnValueChanged += OnDocumentAvailabilityChanged;

				connectionState = Scenario.GetConnectionState();
				connectionState.OnValueChanged += OnConnectionStateChanged;
			}

			RefreshAvailability();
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

			if (connectionState != null)
			{
				this.connectionState.OnValueChanged -= OnConnectionStateChanged;
				this.connectionState = null;
			}
		}

		private void OnConnectionStateChanged(ConnectionState state)
		{
			RefreshAvailability();
		}

		private void OnDocumentAvailabilityChanged(DocumentAvailability availability)
		{
			RefreshAvailability();
		}

		private void RefreshAvailability()
		{
			if (documentAvailability != null && connectionState != null)
			{
				// Both streams are set together, and only for an existing document, so this branch
				// has both current values.
				RefreshAvailability(Documents.CanOpenDocument(connectionState.Value, documentAvailability.Value));
			}
			else
			{
				// Empty and create-new entries have nothing to check, so they stay openable.
				RefreshAvailability(true);
			}
		}

		private void RefreshAvailability(bool available)
		{
			this.unavailableMarker.SetVisible(!available);
			this.documentButton.interactable = available;
		}
	}
}
