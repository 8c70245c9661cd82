/*
 * Drives the document screen's overlay: document name and last-save text, 2D/3D switch buttons,
 * save and PDF buttons, team logo, lock cover, and floating handlers that follow the selected
 * products on screen. Initialize wires the buttons to caller-supplied actions and subscribes to
 * the overlay menu button, options-menu state and lock changes. OnDestroy removes these three
 * subscriptions and dereferences uiRoot, so Initialize must have run first. In doc viewer mode the
 * save, PDF, place-product and handler controls are skipped or destroyed. SelectedProductsChanged
 * stores the selection that the handler position lambdas read on every evaluation.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Core;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using static IxvoNo.DTS.ProductsList;
using IxvoNo.Root;
using IxvoNo.RootInterfaces;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Utility;
using BelnoMex.Core;
using BelnoMex.Dialogues;
using BelnoMex.UI.WindowParts.Dialogue;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
	[ResourcesPath("UI/Forms/Document")]
	public class Document : Base
	{
		#region Serialized fields
		
		public TMP_Text DocumentNameText;
		public TMP_Text DocumentInfoText;
		public Button MenuButton;
		public RawImage TeamLogo;
		public Button PerspectiveSwitchButton2D;
		public Button PerspectiveSwitchButton3D;
		/// <summary>
		/// This dereferences pdfButton, which exists only after Initialize and outside viewer mode.
		/// </summary>
		public Button PDFButton => pdfButton.button;
		public Button ChooseProductForPlaceButton;
		public Button SelectedProductsMenuButton;
		public Button DocumentOptionsButton;
		public Button SaveButton => saveButton.button;
		public TMP_Text SelectedProductsMenuButtonText;
		public ButtonDraggable ProductCopyHandler1;
		public ButtonDraggable ProductCopyHandler2;
		public ButtonDraggable ProductGroupHandler;
		public RawImage DocumentLocker;
		public Image DocumentLockerLogo;
		
		#endregion

		public long? LastSaveDateTimeUTC { get; private set; }
		
		public override UILayers myUILayer => UILayers.Document;

		public Vector2 TeamLogoScreenSize => TeamLogo.rectTransform.GetScreenRect().size;

		bool isPdfBusy;
		public bool IsPdfBusy
		{ 
			get => isPdfBusy;
			// The flag is kept even when no button exists. Unity's bool conversion treats a
			// destroyed button as absent.
			set
			{
				isPdfBusy = value;
				if (pdfButton)
					pdfButton.IsBusy = value;
			}
		}
		
		public IxvoNo.Data.ProductsSelectionPack CurrentProductsSelection => productsSelection;
		
		[SerializeField] private RectTransform requestQuoteDialogueContainer;
		[SerializeField] private BelnoMex.Dialogues.Config requestQuoteDialogueConfig;
		
		public void ShowRequestQuoteDialogue() {
			// Only a Yes result sends the quote request; any other result does nothing.
			AddWindowPart<Dialogue>(requestQuoteDialogueContainer).ShowDialogue(requestQuoteDialogueConfig, true).Done(result =>
			{
				if (result == Results.Yes) {
					ImagesSender.SendRequestQuote();
				}
			});
		}

		ProductsSelectionPack productsSelection;
		WidgetState productButtonsState;
		ProductData handlingProduct;
		bool someProductIsSelected;
		/// <summary>
		/// Set on pointer down or drag and cleared on release by the input handler in Initialize. A
		/// value here means a pointer is still held when a selection arrives.
		/// </summary>
		Vector2? clickThroughInterfaceButtonPressPosition;
		Action onGroupHandlerPickedAutoAction;

		Controls.PDF pdfButton;
		
		bool isSaveBusy;
		public bool IsSaveBusy
		{
			get => isSaveBusy;
			set
			{
				isSaveBusy = value;
				if (saveButton)
					saveButton.IsBusy = value;
			}
		}
		SaveButton saveButton;
		
		IUIRoot uiRoot;

		Action onMenuButton;

		public IPromise Initialize(Action onMenuButton, Action<ButtonProcessResultCallbacks> onSaveButton,
			Action<ButtonProcessResultCallbacks> onScreenshotButton, Action onDocumentOptions,
			Action onChooseProductForPlaceButton, Action onSelectedProductMenuButton, Action<int> onGroupButton, Action<PointerEventData> onHandlerCopyButton)
		{
			this.onMenuButton = onMenuButton;
			// An empty name falls back to the localized default name.
			if (string.IsNullOrEmpty(Document.stateController.Name))
				Localize(DocumentNameText, LocalizationKey.DOCUMENT_DEFAULT_NAME);
			else
				SetCustomText(DocumentNameText, stateController.Name);

			// A persistent save in progress takes priority. Next, having no current document
			// stamps the current time; otherwise the saved timestamp is shown.
			if (Controls.SaveButton.IsBusyPersistent)
				UpdateInfoText("Saving...");
			else if (stateController.CurrentDocument == null)
				UpdateInfoText();
			else
				UpdateInfoText(stateController.SaveTimeStampUTC);
			
			var isDocViewerMode = Core_old.GetConfiguration().DocViewerMode;

			Reinit();
			UpdateCurrentTeamData();
			SetDocumentViewMode(Root.Root.CameraController.Mover.DocumentViewMode.Value);
			PerspectiveSwitchButton2D.onClick.AddListener(() => SetDocumentViewMode(DocumentViewMode.Model2d));
			PerspectiveSwitchButton3D.onClick.AddListener(() => SetDocumentViewMode(DocumentViewMode.Model3d));

			if (!isDocViewerMode)
			{
				pdfButton = AddRoundButton<Controls.PDF>(Anchor.LowerRight);
				pdfButton.Initialize(onScreenshotButton);
				PDFButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			}

			Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight.SetVisible(true);
			Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight.SetMinimumRequirements(ConnectionState.ConnectionEstablished);

			if (!isDocViewerMode)
			{
				saveButton = AddRoundButton<SaveButton>(Anchor.UpperRight);
				saveButton.Initialize(onSaveButton);
			}
			
			if (!isDocViewerMode)
			{
				DocumentOptionsButton.onClick.AddListener(() =>
				{
					// Options clicks are ignored while the document is locked.
					if (!Root.Root.Profile.UserDocuments.DocumentLock.Value)
						onDocumentOptions();
				});
				ChooseProductForPlaceButton.onClick.AddListener(() => onChooseProductForPlaceButton());
			}
			else
			{
				Destroy(ChooseProductForPlaceButton.gameObject);
			}


			// This records the pointer position for every pointer event on the input system, not
			// just those on this form.
			Core_old.InputSystem.OnPointerEvent += (type, evnt) =>
			{
				switch (type)
				{
					case PointerEventTypes.Down:
					case PointerEventTypes.Drag:
						clickThroughInterfaceButtonPressPosition = evnt.position;
						break;
					case PointerEventTypes.Up:
						clickThroughInterfaceButtonPressPosition = null;
						break;
				}
			};
			SelectedProductsMenuButton.onClick.AddListener(() =>
			{
				// The button hides itself on click. SetMenuButtonEnabledState shows it again on
				// the next selection or options-menu change.
				SelectedProductsMenuButton.gameObject.SetActive(false);
				onSelectedProductMenuButton();
			});
			
			uiRoot = Core_old.GetUIRoot();
			uiRoot.OnOptionsMenuStateChanged += SetMenuButtonEnabledState;
			
			if (!isDocViewerMode)
			{
				Action<PointerEventTypes, PointerEventData> cpCallback = (type, evnt) =>
				{
					switch (type)
					{
						case PointerEventTypes.Down:
							// Pressed is not Normal, so tracking stops. trackScreenPositionOnly
							// leaves the handlers' visual state unchanged until drag disables them
							// or release deactivates them.
							SetProductButtonsState(WidgetState.Pressed, true);
							onHandlerCopyButton(evnt);
							break;
						case PointerEventTypes.Drag:
							SetProductButtonsState(WidgetState.Disabled);
							break;
						case PointerEventTypes.Up:
							SetProductButtonsState(WidgetState.Deactivated);
							break;
					}

					// Every event is forwarded so the document also receives the drag that started
					// on the handler.
					Core_old.InputSystem.HandleDocumentEvent(type, evnt);
				};
				Action<PointerEventTypes, PointerEventData> ghCallback = (type, evnt) =>
				{
					if (type == PointerEventTypes.Down)
						onGroupButton(handlingProduct.groupId);
					Core_old.InputSystem.HandleDocumentEvent(type, evnt);
				};
				ProductCopyHandler1.onEvent = cpCallback;
				ProductCopyHandler1.ButtonIsDraggable = true;
				
				ProductCopyHandler2.onEvent = cpCallback;
				ProductCopyHandler2.ButtonIsDraggable = true;
				
				ProductGroupHandler.onEvent = ghCallback;
				ProductGroupHandler.ButtonIsDraggable = true;
			}
			else
			{
				Destroy(ProductCopyHandler1.gameObject);
				Destroy(ProductCopyHandler2.gameObject);
				Destroy(ProductGroupHandler.gameObject);
			}
			// Assigned even in viewer mode, because SelectedProductsChanged may invoke it.
			onGroupHandlerPickedAutoAction = () => onGroupButton(handlingProduct.groupId);

			Root.Root.Profile.UserDocuments.DocumentLock.OnValueChanged += UpdateDocumentLockStatus;
			// Applies the current lock state right away instead of waiting for a change.
			UpdateDocumentLockStatus(Root.Root.Profile.UserDocuments.DocumentLock.Value);
			return new Deferred().Resolve();
		}

		public void Reinit()
		{
			if (!Core_old.GetConfiguration().DocViewerMode)
			{
				MenuButton.gameObject.SetActive(false);
				// The overlay menu button appears after a 0.25 second delay.
				IxvoNo.Common.Timers.Timers.Wait(0.25f)
					.Done(() => { Core.Core.WindowsManager.Overlay.MainMenuButton.SetVisible(true); });
				// Removing before adding keeps repeated Reinit calls from stacking duplicate
				// handlers.
				Core.Core.WindowsManager.Overlay.MainMenuButton.OnClick -= ProcessMenuButtonClick;
				Core.Core.WindowsManager.Overlay.MainMenuButton.OnClick += ProcessMenuButtonClick;
			}
		}
		
		void ProcessMenuButtonClick()
		{
			// The menu is ignored while any window is open.
			if (!Core.Core.WindowsManager.AnyWindowOpened.Value)
				onMenuButton();
		}

		public void UpdateCurrentTeamData()
		{
			Root.Root.Profile.GetCurrentTeamLogo().Done(tex =>
			{
				// The logo loads asynchronously, so the form may already be destroyed when it
				// arrives.
				if (TeamLogo)
				{
					TeamLogo.SetTexture(tex);
				}
			});
		}

		protected override void OnDestroy()
		{
			Core.Core.WindowsManager.Overlay.MainMenuButton.OnClick -= ProcessMenuButtonClick;
			
			uiRoot.OnOptionsMenuStateChanged -= SetMenuButtonEnabledState;
			Root.Root.Profile.UserDocuments.DocumentLock.OnValueChanged -= UpdateDocumentLockStatus;
			base.OnDestroy();
		}

		public void UpdateInfoText(long? lastRevisionSaveTimeUTC = null)
		{
			// The timestamp is in Unix seconds; for example, 0 means 1970-01-01 UTC, shown in
			// local time. Null shows the current time and leaves LastSaveDateTimeUTC null.
			var time = lastRevisionSaveTimeUTC.HasValue
				? DateTimeOffset.FromUnixTimeSeconds(lastRevisionSaveTimeUTC.Value)
				: DateTimeOffset.UtcNow;
			Localize(DocumentInfoText, LocalizationKey.DOC_LAST_SAVE, time.DateTime.ToLocalTime());
			LastSaveDateTimeUTC = lastRevisionSaveTimeUTC;
		}
		
		public void UpdateInfoText(string text)
		{
			DocumentInfoText.text = text;
			LastSaveDateTimeUTC = null;
		}

		public void SelectedProductsChanged(ProductsSelectionPack productsSelection)
		{
			this.productsSelection = productsSelection;
			if (productsSelection != null && productsSelection.products != null && productsSelection.products.Count > 0)
			{
				someProductIsSelected = true;
				SetMenuButtonEnabledState();
				// The label shows the first product's base product name. For example, three
				// selected products give "Name (+2)".
				Root.Root.Data.Products.GetById((Guid) productsSelection.products[0].baseProductId).Done(productInfo =>
				{
					SelectedProductsMenuButtonText.text = productInfo.name;
					if (productsSelection.products.Count > 1)
					{
						SelectedProductsMenuButtonText.text += string.Format(" (+{0})", productsSelection.products.Count - 1);
					}
				});

				if (productsSelection.withHandlers)
				{
					handlingProduct = productsSelection.products[0];
					SetProductButtonsState(WidgetState.Normal);
					// A held pointer means the selection came from a press. The group action then
					// fires at once, and the handler follows the pointer, falling back to the
					// product point after release.
					if (clickThroughInterfaceButtonPressPosition.HasValue)
					{
						onGroupHandlerPickedAutoAction();
						ProductGroupHandler.TrackScreenPosition(() =>
							clickThroughInterfaceButtonPressPosition.GetValueOrDefault(WorldPointToScreen()));
					}
				}
				else
				{
					handlingProduct = null;
					// Pressed is preserved so that an ongoing copy-handler press is not reset by a
					// selection change.
					if (productButtonsState != WidgetState.Pressed)
						SetProductButtonsState(WidgetState.Deactivated);
				}
			}
			else
			{
				someProductIsSelected = false;
				SetMenuButtonEnabledState();
				handlingProduct = null;
				if (productButtonsState != WidgetState.Pressed)
					SetProductButtonsState(WidgetState.Deactivated);
			}
		}
		
		public void UpdateDocumentLockStatus(bool documentIsLocked)
		{
			var logo = Core_old.GetConfiguration().GetSplashScreenSprite();
			DocumentLockerLogo.sprite = logo;
			// The logo is visible only in viewer mode with a sprite. Its alpha animates to 1 when
			// locked and to 0 when unlocked, over 0.5 seconds.
			DocumentLockerLogo.enabled = logo != null && Core_old.GetConfiguration().DocViewerMode;
			Core_old.GetValueAnimator().AnimateAlpha(DocumentLockerLogo, null, documentIsLocked ? 1f : 0f, 0.5f);
			DocumentLocker.gameObject.SetActive(documentIsLocked);
			// These buttons are absent in viewer mode, hence the Unity null checks.
			if (pdfButton)
				pdfButton.gameObject.SetActive(!documentIsLocked);
			if (saveButton)
				saveButton.gameObject.SetActive(!documentIsLocked);
			if (ChooseProductForPlaceButton)
				ChooseProductForPlaceButton.gameObject.SetActive(!documentIsLocked);
			if (documentIsLocked)
			{
				PerspectiveSwitchButton2D.gameObject.SetActive(false);
				PerspectiveSwitchButton3D.gameObject.SetActive(false);
			}
			else
			{
				// Unlocking restores the switch button that matches the current camera mode.
				UpdateSwitchDocumentViewModeButtons(Root.Root.CameraController.Mover.DocumentViewMode.Value);
			}
		}

		void SetDocumentViewMode(DocumentViewMode newMode)
		{
			Root.Root.CameraController.Mover.SwitchToNewView(newMode);
			UpdateSwitchDocumentViewModeButtons(newMode);
		}

		void UpdateSwitchDocumentViewModeButtons(DocumentViewMode mode)
		{
			// Only the button for the other mode is visible; 3D mode shows the 2D button.
			PerspectiveSwitchButton2D.gameObject.SetActive(mode == DocumentViewMode.Model3d);
			PerspectiveSwitchButton3D.gameObject.SetActive(mode == DocumentViewMode.Model2d);
		}

		void SetMenuButtonEnabledState()
		{
			// Shown only when the options menu is closed and some product is selected.
			SelectedProductsMenuButton.gameObject.SetActive(!Core_old.GetUIRoot().OptionsMenuOpenedState &&
			                                                someProductIsSelected);
		}


		void SetProductButtonsState(WidgetState state, bool trackScreenPositionOnly = false)
		{
			productButtonsState = state;
			// The state is recorded before this check, so it stays current even when the handlers
			// are destroyed in viewer mode.
			if (ProductGroupHandler == null || ProductCopyHandler1 == null || ProductCopyHandler2 == null)
				return;
			if (state == WidgetState.Normal)
			{
				ProductGroupHandler.TrackScreenPosition(() => WorldPointToScreen());

				var buttonWidth = ProductGroupHandler.GetComponent<RectTransform>().sizeDelta.x;
				// Each copy handler is offset along camera X by a quarter of the summed x and z
				// bounds, plus one scaled button width on screen. For example, x 2 and z 4 give
				// 1.5 to each side, with handler 2 mirrored left.
				ProductCopyHandler1.TrackScreenPosition(() => WorldPointToScreen(CalculateCopyHandlerHorizontalOffset(0.25f), Vector2.right * Canvas.scaleFactor * buttonWidth));
				ProductCopyHandler2.TrackScreenPosition(() => WorldPointToScreen(CalculateCopyHandlerHorizontalOffset(-0.25f), Vector2.left * Canvas.scaleFactor * buttonWidth));
			}
			else
			{
				ProductGroupHandler.TrackScreenPosition(null);
				ProductCopyHandler1.TrackScreenPosition(null);
				ProductCopyHandler2.TrackScreenPosition(null);
			}

			// When trackScreenPositionOnly is true, only positioning changes and the handlers keep
			// their visual state.
			if (!trackScreenPositionOnly)
			{
				ProductGroupHandler.SetState(state);
				ProductCopyHandler1.SetState(state);
				ProductCopyHandler2.SetState(state);
			}
		}

		/// <summary>
		/// This reads productsSelection, so it is valid only while a selection is stored.
		/// </summary>
		Vector2 CalculateCopyHandlerHorizontalOffset(float horizontalOffsetFactor) => Vector2.right * (productsSelection.groupBoundsSize.x + productsSelection.groupBoundsSize.z) * horizontalOffsetFactor;

		Vector2 WorldPointToScreen() => WorldPointToScreen(Vector2.zero, Vector2.zero);
		/// <summary>
		/// Calculate position of button over product on ground, float above ground.
		/// </summary>
		/// <param name="worldOffsetInCameraSpace">Offset in world position (projection on camera X axis)</param>
		/// <param name="screenOffset">offset in screen position</param>
		Vector2 WorldPointToScreen(Vector2 worldOffsetInCameraSpace, Vector2 screenOffset)
		{
			// The anchor is the group center raised by half the group height, before the camera
			// offsets are applied.
			var point = productsSelection.groupCenter() + Vector3.up * productsSelection.groupBoundsSize.y * 0.5f;
			return Root.Root.CameraController.WorldPointToScreen(point, worldOffsetInCameraSpace, screenOffset);
		}
	}
}
