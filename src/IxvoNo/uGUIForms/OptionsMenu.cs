/*
 * Builds and runs the options panel for the current document or product selection, shown either as
 * a compact quick panel or as a full side panel. Initialize stores the caller's callbacks,
 * positions the panels, points the camera, adds accept and cancel buttons, and takes the first
 * menu build and undo snapshot. RefreshMenuOptions destroys every tracked row control and rebuilds
 * the rows from selectedProducts. It runs again when the selection changes, when a smart clamp's
 * wall attachment or target state changes, and after a target is unlinked. Cancel reverts to the
 * stored snapshot, and OnDestroy drops the event subscriptions taken here.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using IxvoNo.SceneControllers.SmartClamps;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.UI.Controls;
using IxvoNo.UI.Windows;
using IxvoNo.Utility;
using BelnoMex;
using BelnoMex.Common;
using BelnoMex.Core;
using BelnoMex.UI.Data;
using BelnoMex.UI.Windows;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Extensions;
using UnityExtensions.NodeSystem;
using IxvoNo.RootInterfaces;

namespace IxvoNo.uGUIForms
{
	[ResourcesPath("UI/Forms/OptionsMenu")]
	public partial class OptionsMenu : Base
	{
		/// <summary>
		/// Panel shown in quick mode. Initialize anchors it middle-left, and Update watches its
		/// anchored position so that drags are reported back through onQuickMenuPositionChanged.
		/// </summary>
		public RectTransform quickPanel;
		/// <summary>
		/// Parent of the rows built in quick mode. CreateToggle and InstantiateControl choose this
		/// group or fullLayoutGroup from currentModeIsQuickMenu at the moment each control is
		/// created.
		/// </summary>
		public VerticalLayoutGroup quickLayoutGroup;
		/// <summary>
		/// Panel shown in full mode. Its width also sets the camera's screen-center offset, and
		/// Show and Hide slide it in and out as a right-hand panel.
		/// </summary>
		public RectTransform fullPanel;
		public VerticalLayoutGroup fullLayoutGroup;
		/// <summary>
		/// Receives the product header text in full mode. Quick mode writes the same text to a
		/// Header row instead.
		/// </summary>
		public Text menuName;
		/// <summary>
		/// Taken in Initialize so that OnDestroy can unsubscribe from the same instance. Its
		/// progress events hide the menu while a non-null progress value is reported and show it
		/// again when progress returns to null.
		/// </summary>
		private IBusyStatesAggregator busyStatesAggragator;
		/// <summary>
		/// Every row created by CreateToggle or InstantiateControl is added here, and this list is
		/// what refreshes use to find and destroy old rows. A control created without being added
		/// would survive a refresh and stay on screen next to the new rows.
		/// </summary>
		private List<GameObject> menuControlsActive = new List<GameObject>();
		/// <summary>
		/// Accept and cancel are created once per Initialize and kept out of menuControlsActive, so
		/// refreshes never destroy them. Each refresh only toggles their visibility: hidden in
		/// quick mode, shown in full mode.
		/// </summary>
		private Accept acceptButton;
		private Cancel cancelButton;

		/// <summary>
		/// Caller-supplied handlers, captured in Initialize and invoked from row and button
		/// callbacks. The ones invoked in this file are called without a null check, so Initialize
		/// has to receive real delegates for them.
		/// </summary>
		private Action<string> onDocumentNameChanged;
		private Action<bool> onFloorEnabledValueChanged;
		private Action onHideButton;
		private Action<float> onRotationAngleChanged;
		private Action onDeleteButton;
		private Action onCreateDocument;
		private Action<ProductControllerOptionBannerMulti, string> onArtboardEditorProduct;
		private Action<LocalizationKey> onArtboardEditorDocument;
		private Action onGroupUngroupCommand;
		private Action<Color[], Action<Color>> onSelectColorFromListCommand;
		private Action<Color, Action<Color>> onSelectColorFromColorPickerCommand;

		/// <summary>
		/// Current selection together with its option objects. A null value or an empty product
		/// list makes RefreshMenuOptions build the document menu instead of product rows.
		/// </summary>
		private ProductsSelectionPack selectedProducts;

		private Action<Vector2> onQuickMenuPositionChanged;

		/// <summary>
		/// Switch the caller between quick and full modes. Accept and cancel use the quick switch,
		/// and the quick-mode footer uses the full switch.
		/// </summary>
		private Action onMenuModeChangeToQuick;
		private Action onMenuModeChangeToFull;
		/// <summary>
		/// Non-null only while a freshly created document is still unconfirmed. While it is set,
		/// cancel calls it instead of reverting the scene.
		/// </summary>
		private Action onCancelNewDocument;

		/// <summary>
		/// Snapshot read when the menu opens and again on each selection change that is not a
		/// post-change callback. Cancel jumps back to it.
		/// </summary>
		private RevisionData stateForUndo;

		/// <summary>
		/// Fixed for the duration of one Initialize call. It decides which panel is visible, where
		/// new rows are parented, which option rows are built, and whether accept, cancel, header
		/// and footer appear.
		/// </summary>
		private bool currentModeIsQuickMenu;
		/// <summary>
		/// Set from outside through DocumentRenamePopupIsOpened. While it is true, accept still
		/// records an undo state but does not switch to quick mode.
		/// </summary>
		private bool documentRenamePopupIsOpened;
		/// <summary>
		/// Starts at Vector2.zero. The first Update in quick mode therefore reports the panel's
		/// position once if the panel sits anywhere other than zero.
		/// </summary>
		private Vector2 lastKnownQuickPanelAnchoredPosition;
		/// <summary>
		/// Objects this menu is subscribed to, kept so that each subscription is made at most once
		/// and can be removed exactly when the selection changes or the form is destroyed.
		/// </summary>
		private readonly List<SmartClampController> subscribedSmartClampControllers = new List<SmartClampController>();
		private readonly List<ProductControllerOptionSmartClamp> subscribedSmartClampOptions = new List<ProductControllerOptionSmartClamp>();

		/// <summary>
		/// Exposes the accept button's Button once Initialize has created it, and is null before
		/// that.
		/// </summary>
		public Button OKButton { get; private set; }

		public InputField DocumentNameInputField { get; private set; }

		public override UILayers myUILayer => UILayers.OptionsMenu;

		/// <summary>
		/// Sets the form up for one mode and one selection, then returns an already-resolved
		/// promise, so all setup is finished when the call returns. The order of the steps matters.
		/// Callbacks and the selection must be stored before the first refresh. The accept and
		/// cancel buttons must exist before RefreshMenuOptions toggles them. The undo snapshot is
		/// taken after the refresh. onSetSelectionWidgetsState is invoked once with the mode and is
		/// not kept.
		/// </summary>
		public IxvoNo.Common.Promises.IPromise Initialize(
		    bool newModeIsQuickMenu,
		    Vector2? quickMenuPosition,
		    Action onHideButton,
		    Action<string> onDocumentNameChanged,
		    Action<bool> onFloorEnabledValueChanged,
		    Action<float> onRotationAngleChanged,
		    Action onDeleteButton,
		    Action onCreateDocument,
		    Action<ProductControllerOptionBannerMulti, string> onArtboardEditorProduct,
		    Action<LocalizationKey> onArtboardEditorDocument,
		    Action onGroupUngroupCommand,
		    Action<Color[], Action<Color>> onSelectColorFromListCommand,
		    Action<Color, Action<Color>> onSelectColorFromColorPickerCommand,
		    Action<Vector2> onQuickMenuPositionChanged,
		    Action onMenuModeChangeToQuick,
		    Action onMenuModeChangeToFull,
		    Action<bool>
		        onSetSelectionWidgetsState,
		    ProductsSelectionPack initialSelectedProducts,
		    Action onCancelNewDocument)
		{
			this.onHideButton = onHideButton;
			this.onDocumentNameChanged = onDocumentNameChanged;
			this.onFloorEnabledValueChanged = onFloorEnabledValueChanged;
			this.onRotationAngleChanged = onRotationAngleChanged;
			this.onDeleteButton = onDeleteButton;
			this.onCreateDocument = onCreateDocument;
			this.onArtboardEditorProduct = onArtboardEditorProduct;
			this.onArtboardEditorDocument = onArtboardEditorDocument;
			this.onGroupUngroupCommand = onGroupUngroupCommand;
			this.onSelectColorFromListCommand = onSelectColorFromListCommand;
			this.onSelectColorFromColorPickerCommand = onSelectColorFromColorPickerCommand;
			this.onMenuModeChangeToQuick = onMenuModeChangeToQuick;
			this.onMenuModeChangeToFull = onMenuModeChangeToFull;
			this.onQuickMenuPositionChanged = onQuickMenuPositionChanged;
			this.onCancelNewDocument = onCancelNewDocument;
			// Must be assigned before subscribing, because the subscription walks this selection's
			// options.
			this.selectedProducts = initialSelectedProducts;
			SubscribeSmartClampAttachmentChanges();
			// Default placement comes first. A caller-supplied position then replaces only the
			// anchored position, so the middle-left anchor stays in place.
			quickPanel.SetAnchor(Anchor.MiddleLeft, Defaults.OptionsMenuOffset);
			
			if (quickMenuPosition != null)
			{
				quickPanel.anchoredPosition = quickMenuPosition.Value;
			}
			currentModeIsQuickMenu = newModeIsQuickMenu;
			// Tells the caller which mode is active so its selection widgets can match; the
			// argument is true in quick mode.
			onSetSelectionWidgetsState(currentModeIsQuickMenu);
			if (currentModeIsQuickMenu)
			{
				quickPanel.gameObject.SetActive(true);
				fullPanel.gameObject.SetActive(false);
			}
			else
			{
				fullPanel.gameObject.SetActive(true);
				quickPanel.gameObject.SetActive(false);
			}

			// The camera follows the selection only in full mode with a selection. Quick mode, or
			// having no selection, releases the camera.
			if (selectedProducts == null || currentModeIsQuickMenu)
			{
				Root.Root.CameraController.Mover.UnstickFromSelection();
			}
			else
			{
				Root.Root.CameraController.Mover.StickToSelection(selectedProducts.productsSelection);
			}

			// newModeIsQuickMenu equals currentModeIsQuickMenu here. In full mode the screen
			// center moves left by half the full panel's width in screen pixels, so the scene
			// stays centered in the uncovered area. For example, a panel 400 units wide on a
			// canvas with scale factor 1.5 gives an x offset of -400 * 0.5 * 1.5 = -300.
			if (newModeIsQuickMenu)
			{
				Root.Root.CameraController.Mover.SetScreenCenterOffset(Vector2.zero);	
			}
			else
			{
				Root.Root.CameraController.Mover.SetScreenCenterOffset(new Vector2(-fullPanel.sizeDelta.x, 0) * 0.5f * Canvas.scaleFactor);
			}

			// Accept sits top-left at scale 1. Unless the rename popup is open, it returns to
			// quick mode and confirms any new document. It then records the current state as an
			// undo step and returns to this form.
			acceptButton = AddRoundButton<Controls.Accept>(Anchor.UpperLeft, 1.0f);
			acceptButton.Initialize(
				callbacks =>
				{
					if (!documentRenamePopupIsOpened)
					{
						this.onMenuModeChangeToQuick();
						// Clearing this confirms a new document. From then on, cancel reverts to
						// stateForUndo instead of discarding the document.
						this.onCancelNewDocument = null;
					}
					// Recorded even while the rename popup is open, so accepting a rename also
					// leaves an undo step.
					UndoHistory.RememberState();
					callbacks.ProcessedAndReturnToThisForm();
				}
			);
			OKButton = acceptButton.button;
			
			// Cancel sits bottom-left. An unconfirmed new document is discarded through
			// onCancelNewDocument. Otherwise the scene jumps back to stateForUndo and the menu
			// returns to quick mode.
			cancelButton = AddRoundButton<Controls.Cancel>(Anchor.LowerLeft, 1.0f);
			cancelButton.Initialize(
				callbacks =>
				{
					if (this.onCancelNewDocument != null)
					{
						this.onCancelNewDocument();
					}
					else
					{
						// stateForUndo was last read at Initialize or on a selection change that
						// was not a post-change callback, so this reverts every edit made since
						// then.
						UndoHistory.JumpToCustomState(this.stateForUndo);
						this.onMenuModeChangeToQuick();	
					}
					
					callbacks.ProcessedAndReturnToThisForm();
				}
			);
			// Rows left from an earlier Initialize on this instance are destroyed before the first
			// refresh. RefreshMenuOptions would destroy them as well; this only empties the list
			// earlier.
			menuControlsActive.ForEach(x => Destroy(x));
			menuControlsActive.Clear();
			
			// An undo state is recorded before the menu is built. stateForUndo is read after the
			// refresh, so cancel reverts to the scene as it stands once this menu has been built.
			UndoHistory.RememberState();
			RefreshMenuOptions();
			
			stateForUndo = BelnoMex.Core.SceneController.GetCurrent();
			busyStatesAggragator = Core_old.GetBusyStatesAggregator();
			// Removing the handler before adding it keeps at most one subscription, even when
			// Initialize runs twice on the same form. In C#, removing a handler that was never
			// added does nothing.
			busyStatesAggragator.OnBusyProgressChanged -= busyStatesAggragator_OnBusyProgressChanged;
			busyStatesAggragator.OnBusyProgressChanged += busyStatesAggragator_OnBusyProgressChanged;

			// Returned already resolved, so callers that chain on it continue at once.
			return new IxvoNo.Common.Promises.Deferred().Resolve();
		}

		/// <summary>
		/// Drops the smart clamp and busy-progress subscriptions so those sources no longer call
		/// into a destroyed form. The aggregator is null only when Initialize never ran.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnsubscribeSmartClampAttachmentChanges();
			if (busyStatesAggragator != null)
			{
				busyStatesAggragator.OnBusyProgressChanged -= busyStatesAggragator_OnBusyProgressChanged;
			}
		}

		/// <summary>
		/// In quick mode the scene controller node sees each command first. If the node does not
		/// handle it, Delete becomes a one-step undo and is consumed, and every other command falls
		/// through to the base form. In full mode every command goes straight to the base form.
		/// </summary>
		protected internal override void HandleCommand(InputConfig.Command command)
		{
			if (currentModeIsQuickMenu)
			{
				bool handled = NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.SceneController>().TryHandleCommand(command);
				if (handled)
				{
					return;
				}
				if (command == InputConfig.Command.Delete)
				{
					// In quick mode, an unhandled Delete steps back through undo history and never
					// reaches the base form.
					UndoHistory.UndoOneStep();
					return;
				}
			}
			
			base.HandleCommand(command);
		}

		/// <summary>
		/// A non-null progress value means work is in progress, so the form hides with animation
		/// (instant is false). Null means the work has finished, so the form shows again; in full
		/// mode the side panel also slides back in.
		/// </summary>
		private void busyStatesAggragator_OnBusyProgressChanged(float? progress)
		{
			if (progress != null)
			{
				Hide(null, false);
			}
			else
			{
				Show();
			}
		}

		/// <summary>
		/// Swaps in a new selection while keeping the current mode. Subscriptions move from the old
		/// options to the new ones first. The camera binding is then redone with the same rule as
		/// Initialize, and the rows are rebuilt. When isCallbackAfterChanges is true, the existing
		/// stateForUndo is kept, so cancel still reverts past the change that triggered this call.
		/// Otherwise the current scene becomes the new cancel target.
		/// </summary>
		public void DocumentAndSelectedProductsChanged(ProductsSelectionPack selectedProducts, bool isCallbackAfterChanges)
		{
			UnsubscribeSmartClampAttachmentChanges();
			this.selectedProducts = selectedProducts;
			SubscribeSmartClampAttachmentChanges();
			
			if (selectedProducts == null || currentModeIsQuickMenu)
			{
				Root.Root.CameraController.Mover.UnstickFromSelection();
			}
			else
			{
				Root.Root.CameraController.Mover.StickToSelection(selectedProducts.productsSelection);
			}
			RefreshMenuOptions();
			if (!isCallbackAfterChanges)
			{
				stateForUndo = BelnoMex.Core.SceneController.GetCurrent();
			}
		}

		/// <summary>
		/// Walks the selection's options once. A smart clamp option contributes its own
		/// TargetStateChanged event plus its controller's WallAttachmentChanged event; a
		/// free-height option contributes only its controller. The Contains checks prevent double
		/// subscription: a smart clamp option and a free-height option that share one controller
		/// leave that controller subscribed once. A null selection or option list subscribes
		/// nothing.
		/// </summary>
		private void SubscribeSmartClampAttachmentChanges()
		{
			if (selectedProducts == null || selectedProducts.options == null)
			{
				return;
			}

			foreach (ProductControllerOptionBase option in selectedProducts.options)
			{
				SmartClampController controller = null;
				if (option is ProductControllerOptionSmartClamp smartClampOption)
				{
					controller = smartClampOption.Controller;
					if (!subscribedSmartClampOptions.Contains(smartClampOption))
					{
						smartClampOption.TargetStateChanged += SmartClampTargetStateChanged;
						subscribedSmartClampOptions.Add(smartClampOption);
					}
				}
				else if (option is ProductControllerOptionSmartClampFreeHeight freeHeightOption)
				{
					controller = freeHeightOption.Controller;
				}

				// Options of any other type leave controller null and are skipped here.
				if (controller == null || subscribedSmartClampControllers.Contains(controller))
				{
					continue;
				}
				controller.WallAttachmentChanged += SmartClampWallAttachmentChanged;
				subscribedSmartClampControllers.Add(controller);
			}
		}

		/// <summary>
		/// Removes every handler recorded by SubscribeSmartClampAttachmentChanges and empties both
		/// lists, so the next subscribe starts fresh. Entries that now compare equal to null are
		/// skipped for removal but are still cleared from the lists.
		/// </summary>
		private void UnsubscribeSmartClampAttachmentChanges()
		{
			for (int i = 0; i < subscribedSmartClampControllers.Count; i++)
			{
				SmartClampController controller = subscribedSmartClampControllers[i];
				if (controller != null)
				{
					controller.WallAttachmentChanged -= SmartClampWallAttachmentChanged;
				}
			}
			subscribedSmartClampControllers.Clear();

			for (int i = 0; i < subscribedSmartClampOptions.Count; i++)
			{
				ProductControllerOptionSmartClamp option = subscribedSmartClampOptions[i];
				if (option != null)
				{
					option.TargetStateChanged -= SmartClampTargetStateChanged;
				}
			}
			subscribedSmartClampOptions.Clear();
		}

		/// <summary>
		/// Wall attachment decides which smart clamp rows exist (see ShouldRenderSmartClampOption),
		/// so the whole menu is rebuilt. The new attachment value itself is not needed.
		/// </summary>
		private void SmartClampWallAttachmentChanged(bool _)
		{
			RefreshMenuOptions();
		}

		/// <summary>
		/// Target changes alter the status rows and the visibility of options that depend on
		/// targets, so the whole menu is rebuilt.
		/// </summary>
		private void SmartClampTargetStateChanged()
		{
			RefreshMenuOptions();
		}

		/// <summary>
		/// Creates a green-background toggle in the current mode's layout group and registers its
		/// game object so the next refresh destroys it.
		/// </summary>
		private ToggleIxvoNo CreateToggle()
		{
			var toggleIxvoNo = ToggleIxvoNo.CreateVerticalLayoutGreenBackground(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
			menuControlsActive.Add(toggleIxvoNo.gameObject);
			return toggleIxvoNo;
		}

		/// <summary>
		/// Applies the same registration rule as CreateToggle to any control type, placing the
		/// control under the current mode's layout group.
		/// </summary>
		private T InstantiateControl<T>() where T : Controls.Base
		{
			var instantiateControl = InstantiateControl<T>(this.currentModeIsQuickMenu ? this.quickLayoutGroup.transform : this.fullLayoutGroup.transform);
			menuControlsActive.Add(instantiateControl.gameObject);
			return instantiateControl;
		}

		/// <summary>
		/// Called from outside when the document rename popup opens or closes. Only the accept
		/// handler reads the value.
		/// </summary>
		public void DocumentRenamePopupIsOpened(bool isOpened)
		{
			this.documentRenamePopupIsOpened = isOpened;
		}

		/// <summary>
		/// The Unity bool check returns early once this form has been destroyed. This matters
		/// because smart clamp events and unlink buttons can still call in afterwards. Accept and
		/// cancel are shown only in full mode. When the call finishes, menuControlsActive holds
		/// only the rows just built.
		/// </summary>
		public void RefreshMenuOptions()
		{
			if (!this)
			{
				return;
			}
			this.acceptButton.gameObject.SetActive(!this.currentModeIsQuickMenu);
			this.cancelButton.gameObject.SetActive(!this.currentModeIsQuickMenu);
			// The list is copied and emptied before destruction. The rebuild then fills an empty
			// list while the old objects are destroyed through the copy.
			var oldMenuControlsActive = new List<GameObject>(menuControlsActive);
			menuControlsActive.Clear();
			oldMenuControlsActive.ForEach(x => Destroy(x));
			// Any selected product gives the product menu. A null selection or zero products give
			// the document menu.
			if (this.selectedProducts != null && this.selectedProducts.products.Count > 0)
			{
				this.RefreshMenuOptionsAsProductMenu();
			}
			else
			{
				this.RefreshMenuOptionsAsDocumentMenu();
			}
		}

		/// <summary>
		/// Builds the rows from top to bottom: the header in quick mode, the artboard or group
		/// button, rotation, shared toggles for multi-selections in full mode, per-option rows for
		/// a single product, and the quick-mode footer. On-screen order follows creation order,
		/// because every control is parented to the same layout group. The product name arrives
		/// through Respond, which can run later, when the lookup promise completes.
		/// </summary>
		private void RefreshMenuOptionsAsProductMenu()
		{
			Controls.Header headerControl = null;
			if (this.currentModeIsQuickMenu)
			{
				headerControl = InstantiateControl<Controls.Header>();
				headerControl.Initialize(this.onHideButton);
			}
			
			// Captured by the artboard click callback, which reads it at click time. The editor
			// therefore receives the name filled in by Respond, even though the text is empty at
			// this point.
			var headerText = string.Empty;
			// The header names only the first selected product; Respond appends the count of the
			// others.
			Guid productId = this.selectedProducts.products[0].baseProductId;
			// Meters and feet request the team's customized name in that unit. Any other unit
			// falls back to the plain product name looked up by id. In all three branches a
			// failure logs the exception and sets the header text to "product not found".
			switch (MetaController.GetMeasurementUnit())
			{
				case MeasurementUnits.Meters:
					Root.Root.Data.Products.GetCustomizedName(Root.Root.Profile.CurrentTeamInfo.Value.id, productId, MeasurementUnit.Meters).Done(Respond).Fail(ex =>
																																					{
																																						LogHelper.Collector.LogException(ex);
																																						Respond("product not found");
																																					});
					break;
				case MeasurementUnits.Feet:
					Root.Root.Data.Products.GetCustomizedName(Root.Root.Profile.CurrentTeamInfo.Value.id, productId, MeasurementUnit.Feet).Done(Respond).Fail(ex =>
																																				{
																																					LogHelper.Collector.LogException(ex);
																																					Respond("product not found");
																																				});
					break;
				default:
					Root.Root.Data.Products.GetById(productId).Done(productInfo2 => Respond(productInfo2.name)).Fail(ex =>
																										   {
																											   LogHelper.Collector.LogException(ex);
																											   Respond("product not found");
																										   });
					break;
			}

			// True only for a single product whose options include a smart clamp. Such a product
			// gets neither the artboard button nor the rotation control.
			bool ContainsSmartClampController()
			{
				if (this.selectedProducts.products.Count == 1)
				{
					return this.selectedProducts.options.Exists(option => option is ProductControllerOptionSmartClamp);
				}
				return false;
			}

			var hideForSmartClamps = ContainsSmartClampController();
			
			// A single product gets the artboard editor button unless it is a smart clamp. Several
			// products get a group/ungroup button instead.
			if (this.selectedProducts.products.Count == 1)
			{
				if (!hideForSmartClamps)
				{
					// Find returns the first banner option or nothing. Without a banner option the
					// button is still created, but with a null click callback.
					ProductControllerOptionBannerMulti artboardOption =
						(ProductControllerOptionBannerMulti)this.selectedProducts.options.Find(x => x is ProductControllerOptionBannerMulti);
					Action<ButtonProcessResultCallbacks> onClickCallback = null;
					if (artboardOption)
					{
						onClickCallback = callbacks =>
										  {
											  this.onArtboardEditorProduct(artboardOption, headerText);
											  callbacks.ProcessedAndOpenAnotherForm();
										  };
					}
					var artboardButtonControl = this.InstantiateControl<ArtboardButton>();
					artboardButtonControl.Initialize(new LocalizationKeyKeeper(LocalizationKey.ArtboardEditorFormName), onClickCallback);
				}
			}
			else
			{
				// Both labels run the same group/ungroup command. The label reads "ungroup" when
				// the selected products already form one group and "group" otherwise.
				var ungroupButton = InstantiateControl<SimpleButton>();
				ungroupButton.Initialize(callbacks =>
										 {
											 this.onGroupUngroupCommand();
											 callbacks.ProcessedAndReturnToThisForm();
										 });
				if (this.selectedProducts.prodctsBelongsToSingleGroup)
				{
					ungroupButton.SetLabel(LocalizationKey.MenuPressToUngroup);
				}
				else
				{
					ungroupButton.SetLabel(LocalizationKey.MenuPressToGroup);
				}
			}

			if (!hideForSmartClamps)
			{
				// For several products the control starts from the first product's rotation. Each
				// change is passed to onRotationAngleChanged for the caller to apply.
				float rotation = this.selectedProducts.products[0].rotation;
				var rotationControl = this.InstantiateControl<RotationHandler>();
				rotationControl.Init(rotation, r => this.onRotationAngleChanged(r));
			}

			// In full mode a multi-product selection gets shared toggles. Each one is seeded from
			// the first option of its type, and a change writes the new value to every option of
			// that type in the selection, so mixed values become uniform on the first change.
			if (this.selectedProducts.products.Count > 1 && !currentModeIsQuickMenu)
			{
				var firstClipOn = this.selectedProducts.options.Find(x => x is ProductControllerOptionClipOn) as ProductControllerOptionClipOn;
				// The stuck toggle is seeded from the first clip-on that offers stuck, which may
				// be a different option from firstClipOn. Its changes go only to options whose
				// StuckAvailable is true.
				var firstStuckClipOn = this.selectedProducts.options.Find(x => x is ProductControllerOptionClipOn && (x as ProductControllerOptionClipOn).StuckAvailable) as ProductControllerOptionClipOn;
				var firstStackingSwitcher = this.selectedProducts.options.Find(x => x is ISnappingSwitcher) as ISnappingSwitcher;
				var firstClippedOn = this.selectedProducts.options.Find(x => x is ProductControllerOptionClippedOn) as ProductControllerOptionClippedOn;

				if (firstClipOn != null)
				{
					var clipOnToggle = this.CreateToggle();
					// ExecuteWhenValueSetted postpones setup until the option has a value. The
					// null check skips toggles that a refresh destroyed in the meantime.
					firstClipOn.ExecuteWhenValueSetted(() =>
					                                    {
						                                    if (clipOnToggle != null)
						                                    {
							                                    clipOnToggle.Initialize(
								                                    firstClipOn.NameKey,
								                                    firstClipOn.ValueBool,
								                                    newValue =>
								                                    {
									                                    foreach (ProductControllerOptionBase option in this.selectedProducts.options)
									                                    {
										                                    if (option is ProductControllerOptionClipOn clipOn)
										                                    {
											                                    clipOn.ValueBool = newValue;
										                                    }
									                                    }
								                                    });
						                                    }
					                                    });

					var autoFaceToggle = this.CreateToggle();
					firstClipOn.ExecuteWhenValueSetted(() =>
					                                    {
						                                    if (autoFaceToggle != null)
						                                    {
							                                    autoFaceToggle.Initialize(
								                                    firstClipOn.AutoFaceNameKey,
								                                    firstClipOn.AutoFaceWall,
								                                    newValue =>
								                                    {
									                                    foreach (ProductControllerOptionBase option in this.selectedProducts.options)
									                                    {
										                                    if (option is ProductControllerOptionClipOn clipOn)
										                                    {
											                                    clipOn.AutoFaceWall = newValue;
										                                    }
									                                    }
								                                    });
						                                    }
					                                    });

					if (firstStuckClipOn != null)
					{
						var stuckToggle = this.CreateToggle();
						firstStuckClipOn.ExecuteWhenValueSetted(() =>
						                                        {
							                                        if (stuckToggle != null)
							                                        {
								                                        stuckToggle.Initialize(
									                                        firstStuckClipOn.StuckNameKey,
									                                        firstStuckClipOn.Stuck,
									                                        newValue =>
									                                        {
										                                        foreach (ProductControllerOptionBase option in this.selectedProducts.options)
										                                        {
											                                        if (option is ProductControllerOptionClipOn clipOn &&
											                                            clipOn.StuckAvailable)
											                                        {
												                                        clipOn.Stuck = newValue;
											                                        }
										                                        }
									                                        });
							                                        }
						                                        });
					}

				}

				// Matched through the ISnappingSwitcher interface, so one toggle drives every
				// option that implements it, whatever its concrete type. The cast to the option
				// base type is there to reach ExecuteWhenValueSetted.
				if (firstStackingSwitcher != null)
				{
					var optionToggle = this.CreateToggle();
					(firstStackingSwitcher as ProductControllerOptionBase).ExecuteWhenValueSetted(() =>
					                                                                               {
						                                                                               if (optionToggle != null)
						                                                                               {
							                                                                               optionToggle.Initialize(
								                                                                               firstStackingSwitcher.GetLocalization(),
								                                                                               firstStackingSwitcher.ValueBool,
								                                                                               newValue =>
								                                                                               {
									                                                                               foreach (ProductControllerOptionBase option in this
										                                                                               .selectedProducts.options)
									                                                                               {
										                                                                               if (option is ISnappingSwitcher switcher)
										                                                                               {
											                                                                               switcher.ValueBool = newValue;
										                                                                               }
									                                                                               }
								                                                                               });
						                                                                               }
					                                                                               });
				}

				// Follows the same pattern for clipped-on options: the first one seeds the toggle,
				// and changes go to all clipped-on options in the selection.
				if (firstClippedOn != null)
				{
					var optionToggle = this.CreateToggle();
					firstClippedOn.ExecuteWhenValueSetted(() =>
					                                      {
						                                      if (optionToggle != null)
						                                      {
							                                      optionToggle.Initialize(
								                                      firstClippedOn.NameKey,
								                                      firstClippedOn.ValueBool,
								                                      newValue =>
								                                      {
									                                      foreach (ProductControllerOptionBase option in this.selectedProducts.options)
									                                      {
										                                      if (option is ProductControllerOptionClippedOn switcher)
										                                      {
											                                      switcher.ValueBool = newValue;
										                                      }
									                                      }
								                                      });
						                                      }
					                                      });
				}
			}

			// Per-option rows are built only for a single product. The first smart clamp option is
			// found up front so that the filters and the target rows can consult its wall and roof
			// targets; it is null when the product has none.
			if (this.selectedProducts.products.Count == 1)
			{
				var smartClamp = selectedProducts.options.Find(x => x is ProductControllerOptionSmartClamp) as ProductControllerOptionSmartClamp;
				foreach (ProductControllerOptionBase option in this.selectedProducts.options)
				{
					// An option gets a row only when both filters pass. The first limits quick
					// mode to resizable and smart clamp rows. The second hides smart clamp rows
					// whose required target is missing.
					if (!ShouldRenderProductOptionInCurrentMenu(option, smartClamp) ||
					    !ShouldRenderSmartClampOption(option, smartClamp))
					{
						continue;
					}

					// When an option matches more than one test, only the first matching branch in
					// this order runs and decides its control.
					if (option is ProductControllerOptionSmartClamp smartClampOption)
					{
						// Target labels appear only in full mode; unlink buttons appear in both
						// modes.
						CreateSmartClampTargetStatusRows(smartClampOption, includeTargetLabels: !currentModeIsQuickMenu);
					}
					else if (option is ProductControllerOptionColor)
					{
						// Clicking the color row opens a palette list when the option has
						// predefined colors, or otherwise a free color picker seeded with the
						// current color. Both routes call back SetNewColor, which writes the
						// option and updates the swatch. Both pickers are shown through the
						// caller's commands.
						ProductOptionColor control = InstantiateControl<ProductOptionColor>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (control)
							                              {
								                              ProductControllerOptionColor optionColor = (ProductControllerOptionColor)option;
								                              Color value = optionColor.ValueColor;
								                              control.Initialize(
									                              value,
									                              () =>
									                              {
										                              void SetNewColor(Color newValue)
										                              {
											                              optionColor.ValueColor = newValue;
											                              control.SetValue(newValue);
										                              }
										                              if (optionColor.PredefinedColors.Length > 0) //show list of palette colors
										                              {
											                              onSelectColorFromListCommand(optionColor.PredefinedColors, SetNewColor);
										                              }
										                              else
										                              {
											                              onSelectColorFromColorPickerCommand(optionColor.ValueColor, SetNewColor);
										                              }
									                              });
								                              control.SetLabel(optionColor.NameKey);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionGeometrySwitcher)
					{
						// A plain boolean toggle bound to the geometry switcher's ValueBool.
						ToggleIxvoNo optionToggle = CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null)
							                              {
								                              ProductControllerOptionGeometrySwitcher optionGeometrySwitcher =
									                              (ProductControllerOptionGeometrySwitcher)option;
								                              bool value = optionGeometrySwitcher.ValueBool;
								                              optionToggle.Initialize(
									                              optionGeometrySwitcher.NameKey,
									                              value,
									                              newValue => { optionGeometrySwitcher.ValueBool = newValue; });
							                              }
						                              });
					}
					else if (option is ProductControllerOptionSmartClampFreeHeight)
					{
						// This row is reached only when IsAvailable is true. The slider uses the
						// option's own slider mode and height bounds, the current measurement
						// unit, and a step of 0.001.
						var sliderControl = InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var freeHeight = (ProductControllerOptionSmartClampFreeHeight)option;
								                              sliderControl.Init(
									                              freeHeight.ValueFloat,
									                              freeHeight.SliderMode,
									                              MetaController.GetMeasurementUnitId(),
									                              value => freeHeight.ValueFloat = value,
									                              freeHeight.MinHeight,
									                              freeHeight.MaxHeight, 0.001f);
								                              sliderControl.SetLabel(freeHeight.NameKey);
							                              }
						                              });
					}
					else if (TryGetSmartClampToggleState(option, out LocalizationKeyKeeper labelKey, out bool currentState, out Action<bool> onValueChanged))
					{
						// The first TryGetSmartClampToggleState call only selects this branch, for
						// the facing, drag-influence and wall-only-movement options, and its
						// outputs go unused. The call inside the callback runs again so that the
						// label, state and setter reflect the option once its value has been set.
						ToggleIxvoNo optionToggle = CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null &&
							                                  TryGetSmartClampToggleState(option, out LocalizationKeyKeeper keeper, out bool value,
							                                                              out Action<bool> changed))
							                              {
								                              optionToggle.Initialize(keeper, value, changed);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionSmartClampTargetWall targetWall)
					{
						// A button that runs the option's own action when clicked and then returns
						// to this form. The wall target button has no extra visibility condition.
						var button = this.InstantiateControl<SimpleButton>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (button)
							                              {
								                              button.Initialize(callbacks =>
								                                                {
									                                                targetWall.Invoke();
									                                                callbacks.ProcessedAndReturnToThisForm();
								                                                });
								                              button.SetLabel(targetWall.ButtonLabelKey);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionSmartClampTargetRoof targetRoof)
					{
						// Follows the same pattern for the roof target.
						// ShouldRenderSmartClampOption lets this row through only while the clamp
						// has a wall target.
						var button = this.InstantiateControl<SimpleButton>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (button)
							                              {
								                              button.Initialize(callbacks =>
								                                                {
									                                                targetRoof.Invoke();
									                                                callbacks.ProcessedAndReturnToThisForm();
								                                                });
								                              button.SetLabel(targetRoof.ButtonLabelKey);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionSizer)
					{
						// The dimension editor is bounded by the global resizeable-product limits,
						// not by limits on the option. The option's AxisAllowedToScale and the
						// current measurement unit are passed along, and each new size is written
						// straight back to the option.
						var optionDimensions = this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionSizer = (ProductControllerOptionSizer)option;
								                              Vector3 value = optionSizer.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionSizer.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize => { optionSizer.ValueVecor3Size = newSize; });
								                              optionDimensions.SetLabel(optionSizer.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionPartialSizer)
					{
						// The same dimension editor as the sizer, bound to the partial sizer's
						// size.
						var optionDimensions = this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionSizer = (ProductControllerOptionPartialSizer)option;
								                              Vector3 value = optionSizer.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionSizer.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize => { optionSizer.ValueVecor3Size = newSize; });
								                              optionDimensions.SetLabel(optionSizer.NameKey);
							                              }
						                              });
					}
					
					else if (option is ISnappingSwitcher)
					{
						// A toggle for any remaining snapping switcher, labelled with the
						// switcher's own localization.
						ToggleIxvoNo optionToggle = CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null)
							                              {
								                              var snappingSwitcher = (ISnappingSwitcher)option;
								                              bool value = snappingSwitcher.ValueBool;
								                              optionToggle.Initialize(
									                              snappingSwitcher.GetLocalization(),
									                              value,
									                              newValue => { snappingSwitcher.ValueBool = newValue; });
							                              }
						                              });
					}
					else if (option is ProductControllerOptionClippedOn)
					{
						// A toggle bound to the clipped-on option's ValueBool.
						ToggleIxvoNo optionToggle = this.CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null)
							                              {
								                              var clippedOn = (ProductControllerOptionClippedOn)option;
								                              optionToggle.Initialize(clippedOn.NameKey, clippedOn.ValueBool,
								                                                      newValue => { clippedOn.ValueBool = newValue; });
							                              }
						                              });
					}
					else if (option is ProductControllerOptionClipOn)
					{
						// A clip-on option yields up to four rows: clip-on, auto-face, stuck (only
						// when StuckAvailable is true), and a clip position slider. Each row
						// registers its own ExecuteWhenValueSetted callback, so each fills in
						// independently.
						ToggleIxvoNo clipOnToggle = this.CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (clipOnToggle != null)
							                              {
								                              var clipOn =
									                              (ProductControllerOptionClipOn)option;
								                              clipOnToggle.Initialize(clipOn.NameKey, clipOn.ValueBool,
								                                                      newValue =>
								                                                      {
									                                                      clipOn.ValueBool = newValue;
								                                                      });
							                              }
						                              });
						ToggleIxvoNo autoFaceToggle = this.CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (autoFaceToggle != null)
							                              {
								                              var clipOn =
									                              (ProductControllerOptionClipOn)option;
								                              autoFaceToggle.Initialize(clipOn.AutoFaceNameKey, clipOn.AutoFaceWall,
								                                                        newValue =>
								                                                        {
									                                                        clipOn.AutoFaceWall = newValue;
								                                                        });
							                              }
						                              });
						if (((ProductControllerOptionClipOn)option).StuckAvailable)
						{
							ToggleIxvoNo stuckToggle = this.CreateToggle();
							option.ExecuteWhenValueSetted(() =>
							                              {
								                              if (stuckToggle != null)
								                              {
									                              var clipOn = (ProductControllerOptionClipOn)option;
									                              stuckToggle.Initialize(clipOn.StuckNameKey, clipOn.Stuck, newValue =>
									                                                                                        {
										                                                                                        clipOn.Stuck = newValue;
									                                                                                        });
								                              }
							                              });
						}
						// The clip position slider works on the normalized value, ranging from 0
						// to 1 with a step of 0.001. The option's PositionSliderMode and the
						// current measurement unit are passed along.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var clipOn =
									                              (ProductControllerOptionClipOn)option;
								                              sliderControl.Init(
									                              clipOn.ClipPositionNormalized,
									                              clipOn.PositionSliderMode,
									                              MetaController.GetMeasurementUnitId(),
									                              value =>
									                              {
										                              clipOn.ClipPositionNormalized =
											                              value;
									                              },
									                              0, 1, 0.001f);
								                              sliderControl.SetLabel(clipOn.PositionNameKey);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionThingsJumpOnMeSwitcher)
					{
						// When the product controller reports smart clamp stacking as suppressed,
						// the toggle shows unchecked and is disabled whatever ValueBool holds. For
						// example, ValueBool true with suppression gives isChecked = !true && true
						// = false. An option with no product controller is never treated as
						// suppressed.
						ToggleIxvoNo optionToggle = this.CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null)
							                              {
								                              var optionStackingSwitcher =
									                              (ProductControllerOptionThingsJumpOnMeSwitcher)option;
								                              bool isSuppressed = option.ProductController != null && option.ProductController.IsSmartClampStackingSuppressed;
								                              bool isChecked = !isSuppressed && optionStackingSwitcher.ValueBool;
								                              optionToggle.Initialize(
									                              LocalizationKey.MenuStackingOn,
									                              isChecked,
									                              newValue => { optionStackingSwitcher.ValueBool = newValue; });
								                              optionToggle.SetInteractable(!isSuppressed);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionIJumpOnThingsSwitcher)
					{
						// Applies the same suppression rule as the stacking toggle above, under
						// the stacking-as-child label.
						ToggleIxvoNo optionToggle = CreateToggle();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionToggle != null)
							                              {
								                              var optionStackingSwitcher =
									                              (ProductControllerOptionIJumpOnThingsSwitcher)option;
								                              bool isSuppressed = option.ProductController != null && option.ProductController.IsSmartClampStackingSuppressed;
								                              bool isChecked = !isSuppressed && optionStackingSwitcher.ValueBool;
								                              optionToggle.Initialize(
									                              LocalizationKey.MenuStackingAsChildOn,
									                              isChecked,
									                              newValue => { optionStackingSwitcher.ValueBool = newValue; });
								                              optionToggle.SetInteractable(!isSuppressed);
							                              }
						                              });
					}
					else if (option is ProductControllerOptionOptions)
					{
						// A button that opens the options popup with the option's items and its
						// current value highlighted. Picking an item stores that item's key and
						// relabels the button as name and value. Both picking and cancelling
						// return to this form.
						var control = InstantiateControl<SimpleButtonTripleValue>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (control)
							                              {
								                              var optionSelector = (ProductControllerOptionOptions)option;
								                              control.Initialize(callbacks =>
								                                                 {
									                                                 UIController.Show<OptionsListPopup>(
										                                                 popup =>
										                                                 {
											                                                 popup.Init(
												                                                 optionSelector.GetListOfItems());
											                                                 popup.SetCurrentOption(
												                                                 optionSelector.ValueTextKey.GetLocalizationKey());
											                                                 popup.OnOptionSelected +=
												                                                 o =>
												                                                 {
													                                                 optionSelector.ValueTextKey = o.nameKey;
													                                                 control.SetKeyColonKey(
														                                                 optionSelector.NameKey,
														                                                 optionSelector.ValueTextKey);
													                                                 callbacks
														                                                 .ProcessedAndReturnToThisForm();
												                                                 };
											                                                 popup.OnOptionSelectCancelled +=
												                                                 () =>
												                                                 {
													                                                 callbacks
														                                                 .ProcessedAndReturnToThisForm();
												                                                 };
										                                                 });
								                                                 });
								                              LocalizationKeyKeeper valueTextKey = optionSelector.ValueTextKey;
								                              control.SetKeyColonKey(optionSelector.NameKey, valueTextKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionMaterialSwitcher)
					{
						// Uses the same popup flow as the generic option selector, here for
						// material choices.
						var control = InstantiateControl<SimpleButtonTripleValue>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (control)
							                              {
								                              var optionSelector =
									                              (ProductControllerOptionMaterialSwitcher)option;
								                              LocalizationKeyKeeper currentOptionSelected =
									                              optionSelector.ValueTextKey;
								                              control.Initialize(callbacks =>
								                                                 {
									                                                 UIController.Show<OptionsListPopup>(
										                                                 popup =>
										                                                 {
											                                                 popup.Init(
												                                                 optionSelector.GetListOfItems());
											                                                 popup.SetCurrentOption(
												                                                 currentOptionSelected
													                                                 .GetLocalizationKey());
											                                                 popup.OnOptionSelected +=
												                                                 o =>
												                                                 {
													                                                 optionSelector.ValueTextKey = o.nameKey;
													                                                 control.SetKeyColonKey(
														                                                 optionSelector.NameKey,
														                                                 optionSelector.ValueTextKey);
													                                                 callbacks
														                                                 .ProcessedAndReturnToThisForm();
												                                                 };
											                                                 popup.OnOptionSelectCancelled +=
												                                                 () =>
												                                                 {
													                                                 callbacks
														                                                 .ProcessedAndReturnToThisForm();
												                                                 };
										                                                 });
								                                                 });
								                              control.SetKeyColonKey(optionSelector.NameKey, currentOptionSelected);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionBannerMulti)
					{
					}

					else if (option is ProductControllerOptionAnimation)
					{
						// A percent slider over the normalized animation value, from 0 to 1 with a
						// step of 0.001.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionAnimation =
									                              (ProductControllerOptionAnimation)option;
								                              float value = optionAnimation.ValueNormalized;
								                              sliderControl.Init(
																 value,
																 SliderControl.SliderControlModes.Percents,
																 MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              optionAnimation.ValueNormalized = newValue;
									                              },
									                              0.0f,
									                              1.0f,
									                              0.001f);
								                              sliderControl.SetLabel(optionAnimation.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionDiscreteAnimation)
					{
						// A slider over step indices from 0 to MaxValue with a step of 1. Each
						// change is rounded to an index, so 2.6 becomes 3. The displayed text is
						// then replaced by the option's label for that index, both at setup and
						// after every change.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionAnimation =
									                              (ProductControllerOptionDiscreteAnimation)option;
								                              int value = optionAnimation.StepIndex;
								                              sliderControl.Init(
									                              value,
									                              optionAnimation.SliderMode,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              optionAnimation.StepIndex = Mathf.RoundToInt(newValue);
										                              sliderControl.OverrideDisplayValue(optionAnimation.GetDisplayValueForCurrentIndex());
									                              },
									                              0,
									                              optionAnimation.MaxValue,
									                              1);
								                              sliderControl.SetLabel(optionAnimation.NameKey);
								                              sliderControl.OverrideDisplayValue(optionAnimation.GetDisplayValueForCurrentIndex());
							                              }
						                              });
					}

					else if (option is ProductControllerOptionMover)
					{
						// A slider bound to the mover's float value, between its MinValue and
						// MaxValue, with a step of 0.001.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionMover =
									                              (ProductControllerOptionMover)option;
								                              float value = optionMover.ValueFloat;
								                              sliderControl.Init(
									                              value,
									                              optionMover.SliderMode,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              optionMover.ValueFloat = newValue;
									                              },
									                              optionMover.MinValue,
									                              optionMover.MaxValue,
									                              0.001f);
								                              sliderControl.SetLabel(optionMover.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionMover3D)
					{
						// Only the y component is exposed. Because Vector3 is a struct, the setter
						// copies the vector, changes y and assigns the copy back, so x and z keep
						// their values. The range runs from minHeight to maxHeight.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionMover =
									                              (ProductControllerOptionMover3D)option;
								                              float value = optionMover.ValueVector3.y;
								                              sliderControl.Init(
									                              value,
									                              optionMover.sliderMode,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              Vector3 vector = optionMover.ValueVector3;
										                              vector.y = newValue;
										                              optionMover.ValueVector3 = vector;
									                              },
									                              optionMover.minHeight,
									                              optionMover.maxHeight,
									                              0.001f);
								                              sliderControl.SetLabel(optionMover.nameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionTransformShifter)
					{
						// A slider in Units mode on ValueNumeric, bounded by the option's own
						// minimum and maximum.
						var sliderControl = this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionTransformShifter =
									                              (ProductControllerOptionTransformShifter)
									                              option;
								                              float value = optionTransformShifter.ValueNumeric;
								                              sliderControl.Init(
									                              value,
									                              SliderControl.SliderControlModes.Units,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              optionTransformShifter.ValueNumeric = newValue;
									                              },
									                              optionTransformShifter.MinValue,
									                              optionTransformShifter.MaxValue,
									                              0.001f);
								                              sliderControl.SetLabel(optionTransformShifter.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionBendedMesh)
					{
						// A slider in Degrees mode on BendValue, using the option's own minimum,
						// maximum and step.
						var sliderControl =
							this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControl != null)
							                              {
								                              var optionBendedMesh =
									                              (ProductControllerOptionBendedMesh)
									                              option;
								                              float value = optionBendedMesh.BendValue;
								                              sliderControl.Init(
									                              value,
									                              SliderControl.SliderControlModes.Degrees,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              optionBendedMesh.BendValue = newValue;
									                              },
									                              optionBendedMesh.MinValue,
									                              optionBendedMesh.MaxValue,
									                              optionBendedMesh.StepValue);
								                              sliderControl.SetLabel(optionBendedMesh.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionBendedMeshWithTubes)
					{
						// The same bend slider as the plain bended mesh, bound to the tube
						// variant's BendValue.
						var sliderControlBend =
							this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControlBend != null)
							                              {
								                              var optionBendedMesh =
									                              (ProductControllerOptionBendedMeshWithTubes)
									                              option;
								                              float value = optionBendedMesh.BendValue;
								                              sliderControlBend.Init(
									                              value,
									                              SliderControl.SliderControlModes.Degrees,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue => { optionBendedMesh.BendValue = newValue; },
									                              optionBendedMesh.MinValue, optionBendedMesh.MaxValue,
									                              optionBendedMesh.StepValue);
								                              sliderControlBend.SetLabel(optionBendedMesh.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionTrussConstructor4Supports)
					{
						// The four truss constructor branches differ only in option type. Each
						// builds a dimension editor on ValueVecor3Size with the global size limits
						// and the option's allowed axes.
						var optionDimensions =
							this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionFrameworkConstructor =
									                              (ProductControllerOptionTrussConstructor4Supports)
									                              option;
								                              Vector3 value = optionFrameworkConstructor.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionFrameworkConstructor.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize =>
									                              {
										                              optionFrameworkConstructor.ValueVecor3Size = newSize;
									                              });
								                              optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionTrussConstructor2Supports)
					{
						// A truss constructor with two supports, handled like the four-support
						// one.
						var optionDimensions =
							this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionFrameworkConstructor =
									                              (ProductControllerOptionTrussConstructor2Supports)
									                              option;
								                              Vector3 value = optionFrameworkConstructor.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionFrameworkConstructor.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize =>
									                              {
										                              optionFrameworkConstructor.ValueVecor3Size = newSize;
									                              });
								                              optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionTrussConstructorSupport)
					{
						// A single truss support, handled like the four-support constructor.
						var optionDimensions =
							this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionFrameworkConstructor =
									                              (ProductControllerOptionTrussConstructorSupport)
									                              option;
								                              Vector3 value = optionFrameworkConstructor.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionFrameworkConstructor.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize =>
									                              {
										                              optionFrameworkConstructor.ValueVecor3Size = newSize;
									                              });
								                              optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionTrussConstructorHorizontal)
					{
						// A horizontal truss constructor, handled like the four-support
						// constructor.
						var optionDimensions =
							this.InstantiateControl<Dimensions>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (optionDimensions)
							                              {
								                              var optionFrameworkConstructor =
									                              (ProductControllerOptionTrussConstructorHorizontal)
									                              option;
								                              Vector3 value = optionFrameworkConstructor.ValueVecor3Size;
								                              optionDimensions.Initialize(
									                              value,
									                              Defaults.ResizeableProductMinSize,
									                              Defaults.ResizeableProductMaxSize,
									                              optionFrameworkConstructor.AxisAllowedToScale,
									                              MetaController.GetMeasurementUnitId(),
									                              newSize =>
									                              {
										                              optionFrameworkConstructor.ValueVecor3Size = newSize;
									                              });
								                              optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionPanelConstructor)
					{
						// Both sliders are created before the value is known, so they keep their
						// place in the layout. Once the value is set, an axis whose Resize is
						// false has its slider removed from menuControlsActive and destroyed.
						// Removing it from the list keeps the next refresh from destroying it a
						// second time.
						var sliderControlX =
							this.InstantiateControl<SliderControl>();
						var sliderControlY =
							this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControlX != null && sliderControlY != null)
							                              {
								                              var optionPanelConstructor =
									                              (ProductControllerOptionPanelConstructor)
									                              option;
								                              Vector3 value =
									                              optionPanelConstructor.ValueVecor3ElementsCount;
								                              // The X element count runs from 1 in whole steps. Y
								                              // runs from 0.5 in steps of 0.5, giving 0.5, 1, 1.5
								                              // and so on up to the axis MaxSize. Each setter
								                              // rewrites only its own component and keeps the
								                              // others.
								                              if (optionPanelConstructor.AxisXSettings.Resize)
								                              {
									                              sliderControlX.Init(
										                              value.x,
										                              SliderControl.SliderControlModes.Numbers,
										                              MetaController.GetMeasurementUnitId(),
										                              newValue =>
										                              {
											                              Vector3 vectorValue = optionPanelConstructor
												                              .ValueVecor3ElementsCount;
											                              vectorValue.x = newValue;
											                              optionPanelConstructor.ValueVecor3ElementsCount = vectorValue;
										                              },
										                              1,
										                              optionPanelConstructor.AxisXSettings.MaxSize,
										                              1);
									                              sliderControlX.SetLabel(
										                              optionPanelConstructor.AxisXSettings.NameKey);
								                              }
								                              else
								                              {
									                              this.menuControlsActive.Remove(sliderControlX.gameObject);
									                              Destroy(sliderControlX.gameObject);
								                              }
								                              if (optionPanelConstructor.AxisYSettings.Resize)
								                              {
									                              sliderControlY.Init(
										                              value.y,
										                              SliderControl.SliderControlModes.Numbers,
										                              MetaController.GetMeasurementUnitId(),
										                              newValue =>
										                              {
											                              Vector3 vectorValue = optionPanelConstructor
												                              .ValueVecor3ElementsCount;
											                              vectorValue.y = newValue;
											                              optionPanelConstructor.ValueVecor3ElementsCount = vectorValue;
										                              },
										                              0.5f,
																	  optionPanelConstructor.AxisYSettings.MaxSize,
										                              0.5f);
									                              sliderControlY.SetLabel(
										                              optionPanelConstructor.AxisYSettings
											                              .NameKey);
								                              }
								                              else
								                              {
									                              this.menuControlsActive.Remove(sliderControlY.gameObject);
									                              Destroy(sliderControlY.gameObject);
								                              }
							                              }
						                              });
					}

					else if (option is ProductControllerOptionPanelCurvedConstructor)
					{
						// The same element-count sliders as the flat panel constructor, but both
						// axes are always shown, with no Resize check.
						var sliderControlX =
							this.InstantiateControl<SliderControl>();
						var sliderControlY =
							this.InstantiateControl<SliderControl>();
						option.ExecuteWhenValueSetted(() =>
						                              {
							                              if (sliderControlX != null && sliderControlY != null)
							                              {
								                              var optionPanelConstructor =
									                              (ProductControllerOptionPanelCurvedConstructor)
									                              option;
								                              Vector3 value =
									                              optionPanelConstructor.ValueVecor3ElementsCount;
								                              sliderControlX.Init(
									                              value.x,
									                              SliderControl.SliderControlModes.Numbers,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              Vector3 vectorValue = optionPanelConstructor
											                              .ValueVecor3ElementsCount;
										                              vectorValue.x = newValue;
										                              optionPanelConstructor.ValueVecor3ElementsCount =
											                              vectorValue;
									                              },
									                              1,
									                              optionPanelConstructor.AxisXSettings.MaxSize,
									                              1);
								                              sliderControlX.SetLabel(optionPanelConstructor.AxisXSettings
									                                                      .NameKey);
								                              sliderControlY.Init(
									                              value.y,
									                              SliderControl.SliderControlModes.Numbers,
									                              MetaController.GetMeasurementUnitId(),
									                              newValue =>
									                              {
										                              Vector3 vectorValue = optionPanelConstructor
											                              .ValueVecor3ElementsCount;
										                              vectorValue.y = newValue;
										                              optionPanelConstructor.ValueVecor3ElementsCount =
											                              vectorValue;
									                              },
									                              0.5f,
									                              optionPanelConstructor.AxisYSettings.MaxSize,
									                              0.5f);
								                              sliderControlY.SetLabel(optionPanelConstructor.AxisYSettings
									                                                      .NameKey);
							                              }
						                              });
					}

					else if (option is ProductControllerOptionBoxMeshGenerator)
					{
					}
					else
					{
						// Any type not matched above only logs this error and gets no row. Banner
						// and box mesh generator options match empty branches, so they get no row
						// and no error.
						UnityEngine.Debug.LogError($"type {option.GetType()} is not recognized as product option");
					}
				}
			}

			// Quick mode ends with a footer holding delete and a switch to full mode. Null is
			// passed for the footer's other two callbacks.
			if (this.currentModeIsQuickMenu)
			{
				var deleteButton = InstantiateControl<SmallButtonsFooterHandler>();
				deleteButton.Init(onDeleteButton, null, null, onMenuModeChangeToFull);
			}

			// Writes the header once the name lookup answers. With three products selected, the
			// text becomes the first product's name followed by " (+2)". headerControl is created
			// only in quick mode, which is the only mode that writes to it; full mode writes
			// menuName instead.
			void Respond(string productName)
			{
				headerText = productName;
				if (this.selectedProducts != null && this.selectedProducts.products.Count > 1)
				{
					headerText += $" (+{this.selectedProducts.products.Count - 1})";
				}
				if (this.currentModeIsQuickMenu)
				{
					headerControl.SetLabel(headerText);
				}
				else
				{
					this.menuName.text = headerText;
				}
			}
		}

		/// <summary>
		/// Adds the wall rows, then the roof rows. With labels enabled, each target gets a "Wall: "
		/// or "Roof: " line showing the target's label, or the localized "Not linked" text when
		/// there is no target. An unlink button follows only when that target exists. Unlinking
		/// rebuilds the menu at once, because linked targets decide which rows exist.
		/// </summary>
		private void CreateSmartClampTargetStatusRows(ProductControllerOptionSmartClamp smartClamp,
		                                              bool                              includeTargetLabels)
		{
			string notLinkedText = Core_old.GetLocalization().Localize(new LocalizationKeyKeeper("Not linked"));

			if (includeTargetLabels)
			{
				var wallTargetLabel = InstantiateControl<TextLabel>();
				wallTargetLabel.Initialize(null);
				string wallTargetText = smartClamp.HasWallTarget ? smartClamp.WallTargetLabel : notLinkedText;
				wallTargetLabel.SetLabel("Wall: " + wallTargetText);
			}

			if (smartClamp.HasWallTarget)
			{
				var unlinkWallButton = InstantiateControl<SimpleButton>();
				unlinkWallButton.Initialize(callbacks =>
				                            {
					                            smartClamp.UnlinkWallTarget();
					                            RefreshMenuOptions();
					                            callbacks.ProcessedAndReturnToThisForm();
				                            });
				unlinkWallButton.SetLabel(new LocalizationKeyKeeper("Unlink Wall"));
			}

			if (includeTargetLabels)
			{
				var roofTargetLabel = InstantiateControl<TextLabel>();
				roofTargetLabel.Initialize(null);
				string roofTargetText = smartClamp.HasRoofTarget ? smartClamp.RoofTargetLabel : notLinkedText;
				roofTargetLabel.SetLabel("Roof: " + roofTargetText);
			}

			if (smartClamp.HasRoofTarget)
			{
				var unlinkRoofButton = InstantiateControl<SimpleButton>();
				unlinkRoofButton.Initialize(callbacks =>
				                            {
					                            smartClamp.UnlinkRoofTarget();
					                            RefreshMenuOptions();
					                            callbacks.ProcessedAndReturnToThisForm();
				                            });
				unlinkRoofButton.SetLabel(new LocalizationKeyKeeper("Unlink Roof"));
			}
		}

		/// <summary>
		/// Full mode shows every option. Quick mode keeps resizable options, plus the options
		/// accepted by IsQuickSmartClampOption when the product has a smart clamp option.
		/// Everything else appears only in the full menu.
		/// </summary>
		private bool ShouldRenderProductOptionInCurrentMenu(ProductControllerOptionBase option,
		                                                   ProductControllerOptionSmartClamp smartClamp)
		{
			if (!currentModeIsQuickMenu)
			{
				return true;
			}

			if (option is IResizable)
			{
				return true;
			}

			return smartClamp != null && IsQuickSmartClampOption(option);
		}

		/// <summary>
		/// The six option types that may appear in the quick menu of a product with a smart clamp.
		/// </summary>
		private static bool IsQuickSmartClampOption(ProductControllerOptionBase option)
		{
			return option is ProductControllerOptionSmartClamp ||
			       option is ProductControllerOptionSmartClampFacing ||
			       option is ProductControllerOptionSmartClampDragInfluence ||
			       option is ProductControllerOptionSmartClampWallOnlyMovement ||
			       option is ProductControllerOptionSmartClampTargetWall ||
			       option is ProductControllerOptionSmartClampTargetRoof;
		}

		/// <summary>
		/// Maps the three smart clamp boolean options to a label, a current value and a setter for
		/// a toggle. An option whose NameKey holds an empty key gets a fixed fallback label
		/// instead. Any other option gets default outputs and false, which makes the caller skip
		/// this branch.
		/// </summary>
		private static bool TryGetSmartClampToggleState(ProductControllerOptionBase option,
		                                               out LocalizationKeyKeeper labelKey,
		                                               out bool currentState,
		                                               out Action<bool> onValueChanged)
		{
			if (option is ProductControllerOptionSmartClampFacing smartClampFacing)
			{
				labelKey = string.IsNullOrEmpty(smartClampFacing.NameKey.GetLocalizationKey())
					? new LocalizationKeyKeeper("Facing Back")
					: smartClampFacing.NameKey;
				currentState = smartClampFacing.ValueBool;
				onValueChanged = newValue => smartClampFacing.ValueBool = newValue;
				return true;
			}

			if (option is ProductControllerOptionSmartClampDragInfluence smartClampDragInfluence)
			{
				labelKey = string.IsNullOrEmpty(smartClampDragInfluence.NameKey.GetLocalizationKey())
					? new LocalizationKeyKeeper("Move connected parts with clamp")
					: smartClampDragInfluence.NameKey;
				currentState = smartClampDragInfluence.ValueBool;
				onValueChanged = newValue => smartClampDragInfluence.ValueBool = newValue;
				return true;
			}

			if (option is ProductControllerOptionSmartClampWallOnlyMovement smartClampWallOnlyMovement)
			{
				labelKey = string.IsNullOrEmpty(smartClampWallOnlyMovement.NameKey.GetLocalizationKey())
					? new LocalizationKeyKeeper("Wall-only movement")
					: smartClampWallOnlyMovement.NameKey;
				currentState = smartClampWallOnlyMovement.ValueBool;
				onValueChanged = newValue => smartClampWallOnlyMovement.ValueBool = newValue;
				return true;
			}

			labelKey = default(LocalizationKeyKeeper);
			currentState = false;
			onValueChanged = null;
			return false;
		}

		/// <summary>
		/// Hides smart clamp rows that depend on the clamp's current state. Free height follows
		/// IsAvailable, roof target and facing need a wall target, and drag influence needs a roof
		/// target. For a clamp linked to a wall but not a roof, the roof target button and facing
		/// toggle appear, but drag influence does not. Every other option passes.
		/// </summary>
		private static bool ShouldRenderSmartClampOption(ProductControllerOptionBase option,
		                                               ProductControllerOptionSmartClamp smartClamp)
		{
			if (option is ProductControllerOptionSmartClampFreeHeight freeHeightOption)
			{
				return freeHeightOption.IsAvailable;
			}

			if (option is ProductControllerOptionSmartClampTargetRoof)
			{
				return smartClamp != null && smartClamp.HasWallTarget;
			}

			if (option is ProductControllerOptionSmartClampFacing)
			{
				return smartClamp != null && smartClamp.HasWallTarget;
			}

			if (option is ProductControllerOptionSmartClampDragInfluence)
			{
				return smartClamp != null && smartClamp.HasRoofTarget;
			}

			return true;
		}

		/// <summary>
		/// In quick mode, polls the quick panel's anchored position every frame and reports it only
		/// when it has moved. A drag therefore produces one callback per frame of movement and none
		/// while the panel is still. Full mode reports nothing.
		/// </summary>
		private void Update()
		{
			if (this.currentModeIsQuickMenu)
			{
				Vector2 currentQuickPanelPosition = quickPanel.anchoredPosition;
				if (this.lastKnownQuickPanelAnchoredPosition != currentQuickPanelPosition)
				{
					this.onQuickMenuPositionChanged(quickPanel.anchoredPosition);
					this.lastKnownQuickPanelAnchoredPosition = currentQuickPanelPosition;
				}
			}
		}

		/// <summary>
		/// After the base show, full mode also slides the right-hand panel in.
		/// </summary>
		public override void Show(Action onComplete = null)
		{
			base.Show(onComplete);
			if (!currentModeIsQuickMenu)
			{
				ShowRightPanel(fullPanel);
			}
		}

		/// <summary>
		/// After the base hide, full mode also slides the right-hand panel out, honoring the
		/// instant flag.
		/// </summary>
		public override void Hide(Action onComplete = null, bool instant = false)
		{
			base.Hide(onComplete, instant);
			if (!currentModeIsQuickMenu)
			{
				HideRightPanel(fullPanel, instant);
			}
		}
	}
}
