using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DataTransfer;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.Extensions;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Products;
using IxvoNo.Isolated.FontsProvider;
using IxvoNo.Isolated.InputSystem;
using IxvoNo.Isolated.UI;
using IxvoNo.Localization;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using IxvoNo.RootInterfaces;
using IxvoNo.SceneControllers;
using IxvoNo.UI.Common;
using IxvoNo.UI.Forms;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using IxvoNo.ValueAnimator;
using IxvoNo.WebDownloader;
using BelnoMex.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Extensions;
using UnityExtensions.NodeSystem;
using Object = UnityEngine.Object;
using ILocalization = IxvoNo.RootInterfaces.ILocalization;
using IScenario = IxvoNo.RootInterfaces.IScenario;

namespace IxvoNo {
/// <summary>
/// Static entry point for shared services: each getter resolves the single Core_old in the scene,
/// builds or fetches its service on the first call, and keeps it in an instance field so later
/// calls return the same object.
/// </summary>
public class Core_old : MonoBehaviour {
    private IApplicationUpdater ApplicationUpdater;
    private IBusyStatesAggregator BusyStatesAggregator;
    private Common.Configuration cfg;
    private StateNode DocumentState;
    private ILocalization Localization;
    private ILogKeeper LogKeeper;
    private IProductsBank ProductsBank;
    private IProductReportInfoController ProductReportInfoController;
    private IScenario Scenario;
    private IUIRoot UIRoot;
    private IValueAnimator ValueAnimator;
    private IWebDownloader WebDownloader;

    /// <summary>
    /// On the first call the updater is obtained through AddMissingComponent on the core's game
    /// object. Every later call returns the cached field.
    /// </summary>
    public static IApplicationUpdater GetApplicationUpdater() {
        if (instance.ApplicationUpdater == null)
            instance.ApplicationUpdater = instance.gameObject.AddMissingComponent<ApplicationUpdater>();
        return instance.ApplicationUpdater;
    }

    public static IBusyStatesAggregator GetBusyStatesAggregator() {
        if (instance.BusyStatesAggregator == null) instance.BusyStatesAggregator = instance.gameObject.AddMissingComponent<BusyStatesAggregator>();
        return instance.BusyStatesAggregator;
    }

    public static Common.Configuration GetConfiguration() {
        // Uses the cached configuration, or loads the scriptable object from local resources. The
        // result is written back on every call, so a load that returns null is tried again on the
        // next call.
        var configuration = Core_old.instance.cfg ?? Root.Root.LocalResources.GetScriptableObject<Common.Configuration>();
        instance.cfg = configuration;
        return configuration;
    }

    /// <summary>
    /// The document state is a node shared through NodesController, not a component on this object.
    /// </summary>
    public static StateNode GetDocumentState() {
        if (instance.DocumentState == null) instance.DocumentState = NodesController.GetExistingNodeOrCreateNew<StateNode>();
        return instance.DocumentState;
    }

    public static ILocalization GetLocalization() {
        if (instance.Localization == null) instance.Localization = instance.gameObject.AddMissingComponent<Localization.Localization>();
        return instance.Localization;
    }

    public static ILogKeeper GetLogKeeper() {
        if (instance.LogKeeper == null) instance.LogKeeper = instance.gameObject.AddMissingComponent<LogKeeper>();
        return instance.LogKeeper;
    }

    public static IProductsBank GetProductsBank() {
        if (instance.ProductsBank == null) {
            // When the locally cached test tools ask for product prefabs, an error is logged. The
            // server bank component is attached in both branches.
            if (Root.Root.LocalCache.Typed.TryLoad<Configuration.TestTools>(out var testTools) && testTools.useProductPrefabsInsteadOfBundles) {
                LogHelper.Collector.LogError(instance, "local product bank is not supported in builds, use it in editor only");
                instance.ProductsBank = instance.gameObject.AddMissingComponent<ProductsBank.ProductsBankServer>();
            } else {
                instance.ProductsBank = instance.gameObject.AddMissingComponent<ProductsBank.ProductsBankServer>();
            }

            // The component is wrapped, and the wrapper replaces it in the field, so every later
            // caller gets the wrapper rather than the raw server bank.
            instance.ProductsBank = new ProductsBank.ProductsBankBelnomex(instance.ProductsBank);
        }

        return instance.ProductsBank;
    }

    /// <summary>
    /// This is a plain object rather than a component, so it is not tied to the core's game object.
    /// </summary>
    public static IProductReportInfoController GetProductReportInfoController() {
        if (instance.ProductReportInfoController == null)
            instance.ProductReportInfoController = new ProductReportInfoController();
        return instance.ProductReportInfoController;
    }

    public static IScenario GetScenario() {
        if (instance.Scenario == null) instance.Scenario = instance.gameObject.AddMissingComponent<Root.Scenario>();
        return instance.Scenario;
    }

    public static IUIRoot GetUIRoot() {
        if (instance.UIRoot == null) instance.UIRoot = NodesController.GetExistingNodeOrCreateNew<NodeSystem.Nodes.UI>();
        return instance.UIRoot;
    }

    public static IValueAnimator GetValueAnimator() {
        if (instance.ValueAnimator == null) instance.ValueAnimator = instance.gameObject.AddMissingComponent<ValueAnimator.ValueAnimator>();
        return instance.ValueAnimator;
    }

    public static IWebDownloader GetWebDownloader() {
        if (instance.WebDownloader == null) instance.WebDownloader = instance.gameObject.AddMissingComponent<WebDownloader.WebDownloader>();
        return instance.WebDownloader;
    }

    private static Core_old _instance;

    /// <summary>
    /// Searches the scene for the first access and again whenever Unity's null check fails, for
    /// example after the object is destroyed. Every static getter dereferences this, so calling one
    /// with no Core_old in a loaded scene throws a NullReferenceException.
    /// </summary>
    private static Core_old instance {
        get {
            if (_instance == null) _instance = FindObjectOfType<Core_old>();
            return _instance;
        }
    }

    /// <summary>
    /// The object is kept across scene loads before the scenario runs, so the services attached to
    /// it and its children outlive the scene that started them.
    /// </summary>
    private void Start() {
        DontDestroyOnLoad(gameObject);

        GetScenario().Run();
    }

    /// <summary>
    /// Returns a pooled deferred that mirrors the data layer's lookup. A NotFoundException is
    /// turned into a fresh default revision, so callers see a missing document as success. Any
    /// other failure rejects.
    /// </summary>
    public static IPromise<DocumentRevisionInfo> GetRevisionByDocId(Guid documentId) {
        var result = Deferred<DocumentRevisionInfo>.GetFromPool();
        Root.Root.Data.Documents
            .GetRevisionByDocumentId(documentId)
            .Done(rev => { result.Resolve(rev); })
            .Fail(ex => {
                if (ex is DTS.Exceptions.NotFoundException)
                    result.Resolve(CreateDefaultDocumentRevision());
                else
                    result.Reject(ex);
            });

        return result;
    }

    /// <summary>
    /// Builds the default from the current environment: the opened document's dimensions, the
    /// configured default floor material, the current measurement unit and skybox brightness. It
    /// has no products, and its save time is now in Unix seconds. The opened document and current
    /// user info must already hold values.
    /// </summary>
    public static DocumentRevisionInfo CreateDefaultDocumentRevision() {
        var revData = new RevisionData {
            description = "",
            dimensions = Root.Root.OpenedDocument.DocumentDimensions.Value,
            floorArtboardInfo = "",
            floorMaterial = Root.Root.ClientConfig.documentConfig.defaultFloorMaterialId,
            floorEnabled = true,
            measurementUnitId = MetaController.GetMeasurementUnitId(),
            name = string.Empty,
            previewImageId = Guid.Empty,
            products = new ProductData[] { },
            saveTimeStampUTC = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            skyboxBrightness = EnvironmentController.GetSkyboxBrightness()
        };

        var userId = Root.Root.Profile.CurrentUserInfo.Value.id;
        // Each call gets a new random revision id, so two defaults for the same document never
        // share an id.
        return new DocumentRevisionInfo(
            Guid.NewGuid(),
            userId,
            revData,
            true
        );
    }

    /// <summary>
    /// Reloaded whenever the cached provider is missing or reports that it is no longer alive.
    /// </summary>
    public static IFontsProvider FontsProvider {
        get {
            if (instance.fontsProvider == null || !instance.fontsProvider.IsAlive)
                instance.fontsProvider = Root.Root.LocalResources.GetScriptableObject<FontsProvider>();
            return instance.fontsProvider;
        }
    }

    /// <summary>
    /// The instance is created under the core's transform, so it is a child of the object kept
    /// across scene loads. It is replaced when it stops being alive.
    /// </summary>
    public static IInputSystem InputSystem {
        get {
            if (instance.inputSystem == null || !instance.inputSystem.IsAlive)
                instance.inputSystem = Root.Root.LocalResources.GetInstance<InputSystem>(instance.transform);
            return instance.inputSystem;
        }
    }

    /// <summary>
    /// Follows the same rule as InputSystem: it is recreated under the core's transform when
    /// missing or no longer alive.
    /// </summary>
    public static IUIController UIController {
        get {
            if (instance.uiController == null || !instance.uiController.IsAlive)
                instance.uiController = Root.Root.LocalResources.GetInstance<IxvoNo.Isolated.UI.UIController>(instance.transform);
            return instance.uiController;
        }
    }

    private IFontsProvider fontsProvider;
    private IInputSystem inputSystem;

    private IUIController uiController;
}
}

namespace IxvoNo.uGUIForms {
[ResourcesPath("UI/Forms/About")]
public class About : Base {
    public override UILayers myUILayer => UILayers.PopupWindows;

    /// <summary>
    /// Adds a cancel round button at the lower center that passes its callbacks to onHide. The
    /// returned promise is already resolved.
    /// </summary>
    public IPromise Initialize(Action<ButtonProcessResultCallbacks> onHide) {
        AddRoundButton<Controls.Cancel>(Anchor.LowerCenter).Initialize(onHide);

        return new Deferred().Resolve();
    }
}
}

namespace IxvoNo.uGUIForms {
[ResourcesPath("UI/Forms/Artboard")]
public class Artboard : ImageEditor {
    public RectTransform rightPanel; 
    public TMP_Text headerText;
    public override UILayers myUILayer => UILayers.Windows;

    /// <summary>
    /// The scene state captured when the form opens. The cancel path jumps back to it, discarding
    /// every edit made in the form.
    /// </summary>
    private RevisionData stateForUndo;
    /// <summary>
    /// Assigned by SetContent, and called through the lambda given to the base Initialize. It
    /// writes the editor's current elements into the banner slot being edited.
    /// </summary>
    private Action artboardEditorOutputGate;

    /// <summary>
    /// Static, so all Artboard forms share it. It holds the elements written most recently, which
    /// seed a banner slot that has no elements yet.
    /// </summary>
    private static List<ArtboardElement> lastEditedArtboardCache;
    /// <summary>
    /// The banner whose activator callback currently points back at this form, or null when none
    /// does.
    /// </summary>
    private ProductControllerOptionBannerMulti bannerWithActivators;

    public IPromise Initialize(
        Action onClose,
        Action<Action<Guid, Texture2D>> onUploadImageRequest
    ) {
        // The undo history stores its state before the current scene is captured, so the cancel
        // path has a matching point to jump back to.
        UndoHistory.RememberState();
        stateForUndo = BelnoMex.Core.SceneController.GetCurrent();
        
        Initialize(Anchor.UpperLeft,
            callbacks => {
                // On confirm, the banner's activators are detached before onClose, so clicks on
                // the banner no longer reopen content in this form.
                EnableActivators(null, null);
                onClose();
                callbacks.ProcessedAndOpenAnotherForm(); 
            },
            Anchor.LowerLeft,
            callbacks => {
                // when cancel - restore state over to the one we started form with
                UndoHistory.JumpToCustomState(stateForUndo);
                EnableActivators(null, null);
                onClose();
                callbacks.ProcessedAndOpenAnotherForm();
            },
            false,
            onUploadImageRequest,
            () => artboardEditorOutputGate()
        );
        

        return new Deferred().Resolve();
    }

    public IPromise SetHeader(LocalizationKey header) {
        Localize(headerText, header);

        return new Deferred().Resolve();
    }

    public IPromise SetHeader(string header) {
        SetCustomText(headerText, header);

        return new Deferred().Resolve();
    }

    /// <summary>
    /// Copy, paste and delete are handled here. Any other command falls through to the base class,
    /// which only logs a warning.
    /// </summary>
    protected internal override void HandleCommand(Configuration.InputConfig.Command command) {
        if (command == Configuration.InputConfig.Command.Copy) {
            HandleCommandCopyToClipboard();
        } else if (command == Configuration.InputConfig.Command.Paste) {
            HandleCommandPasteFromClipboard();
        } else if (command == Configuration.InputConfig.Command.Delete) {
            HandleCommandDelete();
        } else
            base.HandleCommand(command);
    }

    private void HandleCommandCopyToClipboard() {
        var selectedElements = GetSelectedElements();
        // An empty selection clears the clipboard, so a later paste does not bring back older
        // content.
        if (selectedElements != null && selectedElements.Count > 0)
            Root.Root.Clipboard.Set(
                new ClipboardContent(selectedElements)
            );
        else
            Root.Root.Clipboard.Clear();
    }

    private void HandleCommandPasteFromClipboard() {
        // Only artboard elements and images are pasted. Any other content type is ignored.
        if (Root.Root.Clipboard.TryGet(out var content))
            switch (content.type) {
                case ClipboardContent.Type.artboard:
                    AddElements(content.artboardElements, true);
                    break;
                case ClipboardContent.Type.image:
                    // A pasted image is wrapped as an image record and posted to the data layer.
                    // The texture is added under the new record's id right away, without waiting
                    // for the post to finish.
                    var image = DTS.Image.Create(content.texture);
                    Root.Root.Data.Images.Post(image);
                    AddTexture(image.id, content.texture);
                    break;
            }
    }

    public IPromise SetContent(IProductsSelection productsSelection, ProductControllerOptionBannerMulti banner) {
        // The public overload chooses the slot through GetBestBannerIndex, and the private
        // overload does the work.
        return SetContent(
            productsSelection,
            banner,
            IxvoNo.SceneControllers.Helpers.GetBestBannerIndex(banner)
        );
    }

    private IPromise SetContent(IProductsSelection productsSelection, ProductControllerOptionBannerMulti banner, int bannerIndex) {
        var deferred = new Deferred();

        // NOTE: use internal banner details directly - not to trigger kits synch loop
        var bannerElements = banner.GetDetails(bannerIndex);
        // A null detail list is treated as empty, so the rest of the method can always add to it.
        if (bannerElements == null)
            bannerElements = new List<ArtboardElement>();

        // An empty slot is prefilled with a copy of the last edited elements. A slot that already
        // has elements keeps its own.
        if (bannerElements.Count == 0 && lastEditedArtboardCache != null && lastEditedArtboardCache.Count > 0)
            bannerElements.AddRange(lastEditedArtboardCache);

        var bannerArtboardSize = banner.GetArtboardSize(bannerIndex);

        // The closure captures this banner and index, so output always goes to the slot that was
        // loaded, even if the form moves on later. It also updates the shared cache.
        artboardEditorOutputGate = () => {
            var currentState = GetCurrentState();
            banner.SetDetails(bannerIndex, currentState, false);
            lastEditedArtboardCache = currentState;
        };
        // Activators are rewired before this slot is marked active, so clicking another slot on
        // the same banner calls SetContent again with that slot's index.
        EnableActivators(productsSelection, banner);
        banner.SetActiveArtboard(bannerIndex);
        Root.Root.CameraController.Mover.StickToSelection(productsSelection, banner.GetBannerCenter(bannerIndex),
            banner.GetBannerRotation(bannerIndex));
        // Shifts the camera's screen center left by half the right panel's width in screen pixels.
        // For example, a 400-unit panel at scale factor 1.5 gives an offset of -300, which centers
        // the banner in the area the panel leaves visible.
        Root.Root.CameraController.Mover.SetScreenCenterOffset(new Vector2(-rightPanel.sizeDelta.x * 0.5f * Canvas.scaleFactor, 0.0f));

        // we need to wait a bit for right panel to move (see Show/Hide funcs of the base class)
        Timers.WaitOneFrame().Done(() => {
            // The result of TryGetProjection is not checked. The projection it returns is passed
            // on as it is.
            banner.TryGetProjection(bannerIndex, out var projection);
            SetContent(bannerArtboardSize, bannerElements, projection);
            deferred.Resolve();
        });

        // The returned deferred resolves only after the delayed content load, one frame later.
        return deferred;
    }

    private void EnableActivators(IProductsSelection productsSelection, ProductControllerOptionBannerMulti bannerPack) {
        // Returns early when the requested banner is already wired, including when both are null,
        // so repeated calls for the same banner do nothing.
        if (bannerWithActivators == bannerPack) return;

        // The previous banner loses its callback and active slot before the new one is attached,
        // so at most one banner calls back into this form.
        if (bannerWithActivators != null) {
            bannerWithActivators.SetBannerActivatorCallback(null);
            bannerWithActivators.SetActiveArtboard(null);
            bannerWithActivators = null;
        }

        if (bannerPack != null) {
            bannerWithActivators = bannerPack;
            // A click on another slot reloads the form with that slot and the selection given when
            // the banner was wired.
            bannerWithActivators.SetBannerActivatorCallback(bannerIndex => {
                SetContent(productsSelection, bannerPack, bannerIndex);
            });
        }

    }

    public override void Show(Action onComplete = null) {
        base.Show(onComplete);
        // The right panel slides to its shown position, an anchored position of zero, at the same
        // time as the form appears.
        ShowRightPanel(rightPanel);
    }

    public override void Hide(Action onComplete = null, bool instant = false) {
        // Activators are detached only while the form is shown, so hiding a form that is already
        // hidden leaves the banner alone.
        if (ShowHideController.IsShown)
            EnableActivators(null, null);
        base.Hide(onComplete, instant);
        // The panel slides out to the right by its own width. With instant set, it jumps there.
        HideRightPanel(rightPanel, instant);
    }
}
}

namespace IxvoNo.uGUIForms {
[ResourcesPath("UI/Forms/Background")]
public class Background : Base {
    [SerializeField] private RawImage backgroundImage;
    public override UILayers myUILayer => UILayers.UIBackground;

    /// <summary>
    /// The prefab's own texture is recorded by Initialize. Until Initialize runs,
    /// SetDefaultBackground applies a null texture.
    /// </summary>
    private Texture defaultTexture;

    public IPromise Initialize() {
        defaultTexture = backgroundImage.texture;

        return new Deferred().Resolve();
    }

    public void SetBackground(Sprite sprite) {
        // Unity's bool conversion treats both null and destroyed sprites as false, and either case
        // restores the default.
        if (sprite)
            backgroundImage.SetSprite(sprite);
        else
            SetDefaultBackground();
    }

    public void SetBackground(Texture2D texture) {
        if (texture)
            backgroundImage.SetTexture(texture);
        else
            SetDefaultBackground();
    }

    public void SetDefaultBackground() {
        backgroundImage.SetTexture(defaultTexture);
    }
}
}

namespace IxvoNo.uGUIForms {
public abstract class Base : UI.Forms.Base {
    private Canvas _canvas;
    private ShowHideController _showHideController;

    /// <summary>
    /// Looked up in the children on first access and cached. It stays null when the form has no
    /// canvas, and it is searched again on the next access.
    /// </summary>
    public Canvas Canvas {
        get {
            if (_canvas == null) _canvas = GetComponentInChildren<Canvas>();
            return _canvas;
        }
    }

    /// <summary>
    /// A new component is added on first access instead of looking for an existing one, then it is
    /// cached.
    /// </summary>
    public ShowHideController ShowHideController {
        get {
            if (_showHideController == null) _showHideController = gameObject.AddComponent<ShowHideController>();
            return _showHideController;
        }
    }

    public static StateNode stateController;

    public virtual bool IgnoreHideAllForms => false;

    public virtual void ShowButNoInteraction(Action onComplete = null) {
        ShowHideController.ShowButNoInteraction(onComplete);
    }

    public virtual void Show(Action onComplete = null) {
        ShowHideController.Show(onComplete);
    }

    public virtual void Hide(Action onComplete = null, bool instant = false) {
        ShowHideController.Hide(onComplete, instant);
    }

    public virtual void SetInteractable(bool interactable) {
        ShowHideController.SetInteractable(interactable);
    }

    /// <summary>
    /// Both sides share the shown position of an anchored zero. Only hiding pushes a panel off to
    /// the left or right.
    /// </summary>
    protected void ShowLeftPanel(RectTransform panel) {
        StartCoroutine(MovePanel(panel, Vector2.zero, Defaults.ShowHideAnimationTime));
    }

    protected void ShowRightPanel(RectTransform panel) {
        StartCoroutine(MovePanel(panel, Vector2.zero, Defaults.ShowHideAnimationTime));
    }

    protected void HideLeftPanel(RectTransform panel, bool instant) {
        // A panel 300 units wide is moved to (-300, 0), just past the left edge. With instant set,
        // the transition time is 0.
        StartCoroutine(MovePanel(panel, new Vector2(-panel.rect.width, 0.0f), instant ? 0 : Defaults.ShowHideAnimationTime));
    }

    protected void HideRightPanel(RectTransform panel, bool instant) {
        StartCoroutine(MovePanel(panel, new Vector2(panel.rect.width, 0.0f), instant ? 0 : Defaults.ShowHideAnimationTime));
    }

    /// <summary>
    /// Moves the panel linearly from its current position to the target over transitionTime
    /// seconds. The first step runs inside StartCoroutine. With a time of 0, endTime equals
    /// startTime, so the target is set at once and the division is never reached.
    /// </summary>
    private IEnumerator MovePanel(RectTransform panel, Vector2 target, float transitionTime) {
        var startTime = Time.time;
        var endTime = startTime + transitionTime;
        var startValue = panel.anchoredPosition;

        while (true) {
            if (Time.time >= endTime) {
                panel.anchoredPosition = target;
                break;
            }

            // This is the fraction of time elapsed. For example, 0.15 s into a 0.3 s move gives
            // 0.5, the halfway point.
            var deltaTime = (Time.time - startTime) / transitionTime;
            panel.anchoredPosition = Vector2.Lerp(startValue, target, deltaTime);

            yield return null;
        }
    }

    // footer, header panels
    protected virtual T CreateLayout<T>() where T : Layouts.Base {
        // The layout prefab is created as a child of the form.
        return Instantiate(Root.Root.LocalResources.GetPrefab<T>(), transform);
    }

    protected T GetControlPrefab<T>() where T : MonoBehaviour {
        // Controls marked with a resources path are loaded as their own prefab. All others are
        // taken from the shared ControlsContainer prefab.
        if (AttributeUtil.GetAttributeOfType<ResourcesPathAttribute, T>() != null)
            return Root.Root.LocalResources.GetPrefab<T>();
        else
            return Root.Root.LocalResources.GetPrefab<ControlsContainer>().GetControl<T>();
    }

    protected T InstantiateControl<T>(Transform parent) where T : MonoBehaviour {
        var sourceControls = GetControlPrefab<T>();
        // Passing false keeps the prefab's local placement under the new parent instead of its
        // world position.
        var control = Instantiate(sourceControls, parent, false);
        control.transform.localScale = sourceControls.transform.localScale; // workaround for prefab of the stashed overrides issue (scale gets reset to 1.0f)
        return control;
    }

    protected T InstantiateControl<T>(Transform parent, Anchor anchor) where T : Controls.Base {
        var control = InstantiateControl<T>(parent);

        control.GetComponent<RectTransform>()
            .SetAnchor(anchor, Defaults.RoundButtonOffset);
        return control;
    }

    /// <summary>
    /// The parent defaults to the form's canvas. offsetScale scales the distance from the anchor,
    /// so 0.5 halves it.
    /// </summary>
    protected T AddRoundButton<T>(Anchor anchor, float offsetScale = 1.0f) where T : Controls.Base {
        return AddRoundButton<T>(anchor, Canvas.transform, offsetScale);
    }

    protected T AddRoundButton<T>(Anchor anchor, Transform parent, float offsetScale = 1.0f) where T : Controls.Base {
        var control = InstantiateControl<T>(parent);

        control.GetComponent<RectTransform>()
            .SetAnchor(anchor, Defaults.RoundButtonOffset * offsetScale);
        return control;
    }

    protected RadioButton AddRadioButton(Anchor anchor) {
        var control = InstantiateControl<RadioButton>(Canvas.transform);

        control.GetComponent<RectTransform>()
            .SetAnchor(anchor, Defaults.RoundButtonOffset);
        return control;
    }

    protected T AddLayoutGroup<T>(Transform parent) where T : HorizontalOrVerticalLayoutGroup {
        // A bare game object named after the group type. SetParent keeps world values by default,
        // so the local scale is reset to one in case the parent is scaled.
        var group = new GameObject(typeof(T).Name);
        group.transform.SetParent(parent);
        group.transform.localScale = Vector3.one;
        return group.AddComponent<T>();
    }

    protected TextLabel AddTextLabel(Transform parent, Anchor anchor) {
        // With no parent, the label goes on the form's canvas.
        var controlTransform = parent ?? Canvas.transform;
        var control = InstantiateControl<TextLabel>(controlTransform);

        control.GetComponent<RectTransform>()
            .SetAnchor(anchor, Defaults.RoundButtonOffset);

        // The text is aligned to the same edge or corner as the anchor, so it stays against that
        // side. Anchors that are not listed keep the prefab's alignment.
        switch (anchor) {
            case Anchor.UpperLeft:
                control.LabelText.alignment = TextAlignmentOptions.TopLeft;
                break;
            case Anchor.UpperCenter:
                control.LabelText.alignment = TextAlignmentOptions.Top;
                break;
            case Anchor.UpperRight:
                control.LabelText.alignment = TextAlignmentOptions.TopRight;
                break;
            case Anchor.MiddleLeft:
                control.LabelText.alignment = TextAlignmentOptions.Left;
                break;
            case Anchor.MiddleCenter:
                control.LabelText.alignment = TextAlignmentOptions.Center;
                break;
            case Anchor.MiddleRight:
                control.LabelText.alignment = TextAlignmentOptions.Right;
                break;
            case Anchor.LowerLeft:
                control.LabelText.alignment = TextAlignmentOptions.BottomLeft;
                break;
            case Anchor.LowerCenter:
                control.LabelText.alignment = TextAlignmentOptions.Bottom;
                break;
            case Anchor.LowerRight:
                control.LabelText.alignment = TextAlignmentOptions.BottomRight;
                break;
        }

        return control;
    }

    protected Row AddRow(Transform parent) {
        // Row is filled field by field. It is a horizontal group holding left and right vertical
        // columns with minimum widths and spacing from Defaults.
        Row rowPanel = default;
        rowPanel.horizontalPanel = AddLayoutGroup<HorizontalLayoutGroup>(parent);
        rowPanel.horizontalPanel.spacing = Defaults.HorizontalInterGroupSpacing;

        rowPanel.leftPanel =
            AddLayoutGroup<VerticalLayoutGroup>(rowPanel.horizontalPanel.transform); // left panel (around video / image end elements)
        rowPanel.leftPanel.spacing = Defaults.LayoutGroupSpacing;
        // Forced height expansion is turned off so each child keeps its preferred height instead
        // of stretching to fill the column.
        rowPanel.leftPanel.childForceExpandHeight = false;
        rowPanel.leftPanel.gameObject.AddComponent<LayoutElement>().minWidth = Defaults.LeftLayoutGroupWidth;

        rowPanel.rightPanel =
            AddLayoutGroup<VerticalLayoutGroup>(rowPanel.horizontalPanel.transform); // right panel (around video / image end elements)
        rowPanel.rightPanel.spacing = Defaults.LayoutGroupSpacing;
        rowPanel.rightPanel.childForceExpandHeight = false;
        rowPanel.rightPanel.gameObject.AddComponent<LayoutElement>().minWidth = Defaults.RightLayoutGroupWidth;
        return rowPanel;
    }

    protected virtual void Awake() {
        // Each form gets its canvas scaler as soon as it wakes.
        AttachCanvasScaler();
    }

    protected void AttachCanvasScaler() {
        // Nothing is added when the form has no canvas or its canvas already has a scaler.
        if (Canvas == null) return;
        if (Canvas.gameObject.GetComponent<CanvasScaler>() != null) return;

        AddCanvasScaler(Canvas.gameObject);
    }

    /// <summary>The forms' canvas scaler: scaled with the screen from the reference resolution.</summary>
    public static void AddCanvasScaler(GameObject canvasObject) {
        var canvasScaler = canvasObject.AddComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = Defaults.CanvasReferenceResolution;
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        // Width and height count equally, blended in log space. A screen twice as wide as the
        // reference at the same height gets a scale factor of about 1.41, the square root of 2 ×
        // 1.
        canvasScaler.matchWidthOrHeight = 0.5f;
        canvasScaler.referencePixelsPerUnit = 100f;
    }

    /// <summary>
    /// This is the fallback for unhandled commands. Subclasses such as Artboard handle their own
    /// commands and pass the rest here, where they are only logged.
    /// </summary>
    protected internal virtual void HandleCommand(Configuration.InputConfig.Command command) {
        LogHelper.Collector.LogWarning(this, $"command {command} received by window {GetType().Name} but not handled");
    }

    protected internal virtual void HandleModeChanged(Configuration.InputConfig.Mode mode, bool state) {
        LogHelper.Collector.LogWarning(this, $"change mode {mode}:{state} received by window {GetType().Name} but not handled");
    }
}
}

namespace IxvoNo.uGUIForms {
public abstract class BaseLayouted<TLayout> : Base where TLayout : Layouts.Base {
    /// <summary>
    /// Layout stays null until CreateLayout is called.
    /// </summary>
    protected TLayout Layout { get; private set; }

    protected void CreateLayout() {
        Layout = CreateLayout<TLayout>();
        // The scaler is attached again after the layout is created. Canvas is searched again while
        // its cached value is null, so a canvas brought in by the layout prefab gets a scaler
        // here.
        AttachCanvasScaler();
    }
}
}

namespace IxvoNo.uGUIForms {
public abstract class BasePopup<TLayout> : BaseLayouted<TLayout> where TLayout : Layouts.BasePopup {
    /// <summary>
    /// All popups are drawn on the popup window layer, the same layer About uses.
    /// </summary>
    public override UILayers myUILayer => UILayers.PopupWindows;

    protected FloatingLogo AddFloatingLogo(Anchor anchor = Anchor.UpperCenter) {
        // The logo is placed on the form's canvas, anchored by default at the upper center with
        // the round button offset.
        var control = InstantiateControl<FloatingLogo>(Canvas.transform);

        control.GetComponent<RectTransform>()
            .SetAnchor(anchor, Defaults.RoundButtonOffset);
        return control;
    }
}
}
