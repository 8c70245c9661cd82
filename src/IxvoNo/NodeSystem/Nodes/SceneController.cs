/*
 * Keeps the products placed in the 3D scene and turns pointer input into selection, camera moves
 * and group transforms. Products live in sceneProducts, and each carries a groupId. A
 * ProductsGroup built over some of them becomes selectedGroup, which owns the selection box and
 * the rotation, scale and move handles. Pointer events enter through OnInputEvent, are hit-tested,
 * and are routed by event type and by the currentInputMode state machine: a pointer Down sets the
 * mode, Drag reads it and Up resets it to None. Document loading, clipboard commands, saving, and
 * floor and environment setup are called from outside, and most selection changes end with
 * SendSelectedProductsList notifying the OnSelectedProductsChanged listener.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products;
using IxvoNo.NodeSystem.Nodes.SC;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using IxvoNo.SceneControllers.SmartClamps;
using UnityEngine;
using UnityExtensions.NodeSystem;
using BelnoMex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using BelnoMex.Products;
using DocumentViewMode = IxvoNo.DTS.Enums.DocumentViewMode;

namespace IxvoNo.NodeSystem.Nodes
{
    using Core = BelnoMex.Core;

    public class SceneController : NodeBase
    {
        public RotationRing RotationRingPrefab;
        public ScaleHandler ScaleHandlerPrefab;
        public MoveHandler MoveHandlerPrefab;
        public GameObject SceneEnvironmentPrefab;
        /// <summary>
        /// The setter is public and the getter private. The callback is invoked without a null
        /// check from SendSelectedProductsList, so EverythingIsReadyForInit requires it to be
        /// assigned before initialization.
        /// </summary>
        public Action<ProductsSelectionPack, bool> OnSelectedProductsChanged { private get; set; }

        /// <summary>
        /// XZ rectangle that dragged groups must stay inside: the document footprint grown on every
        /// side by Defaults.MaxDraggingDistanceOutFromScene. The rect's y axis holds world z. It is
        /// rebuilt by UpdateDocumentOptions.
        /// </summary>
        private Rect sceneBordersRect;
        private Vector3 documentDimensions;
        private List<Product> sceneProducts = new List<Product>();
        /// <summary>
        /// Latest PointerEventData for each pointer currently held down, keyed by pointerId and
        /// maintained by RemoveThisPointerFromKnownPressed. Its Count is what separates one-finger
        /// input from multi-touch.
        /// </summary>
        private readonly List<PointerEventData> pressedTaps = new List<PointerEventData>();
        private SceneFloorController sceneFloorController;

        /// <summary>
        /// Current interaction. HandlePointerDown, GroupDraggableButtonTouched and the delayed-drag
        /// paths set it, HandleDrag dispatches on it, and HandlePointerUp always returns it to
        /// None.
        /// </summary>
        private InputModes currentInputMode = InputModes.None;

        private GameObject environmentInstance;

        /// <summary>
        /// Group id recorded when a group link button is touched. On pointer up over a product of
        /// another group, that group is merged into this id. The value is not cleared afterwards.
        /// </summary>
        private int? sourceLinkGroupId;

        /// <summary>
        /// Current selection. It may cover products from several groups. Replacing it goes through
        /// CreateSelectionBoxForGroup or HideAllSelectionBoxes, which end its visual suppression
        /// and call Die on it first.
        /// </summary>
        private ProductsGroup selectedGroup = null;

        /// <summary>
        /// Handles taken in HandlePointerDown and read by ScaleSelectedGroup and
        /// MoveSelectedGroup(Vector2). They are reset to null whenever handles of that kind are
        /// destroyed.
        /// </summary>
        private ScaleHandler scaleHandlerCurrentlyGrabbed;
        private MoveHandler moveHandlerCurrentlyGrabbed;

        private IInputSystem inputSystem;

        /// <summary>
        /// DelayedDragStarted covers the gap between spawning or copying a group and the frame in
        /// which its options have all been applied, so that dragging can begin;
        /// DraggingGroupHandler is set from outside by GroupDraggableButtonTouched.
        /// </summary>
        enum InputModes
        {
            None,
            DelayedDragStarted,
            DraggingSelectedGroup,
            DraggingGroupHandler,
            RotatingSelectedGroup,
            ScalingSelectedGroup,
            MovingSelectedGroup,
        }

        /// <summary>
        /// Result of one hit test. At most one of rotationRing, scaleHandler and moveHandler is
        /// set, and each is reported only together with the product that owns it.
        /// </summary>
        struct SceneHitInfo
        {
            public Product product;
            public Collider collider;
            public RotationRing rotationRing;
            public ScaleHandler scaleHandler;
            public MoveHandler moveHandler;
        }

        /// <summary>
        /// Grid visibility override used only while in screenshot mode. Null means no override, and
        /// the view mode then decides.
        /// </summary>
        private bool? manualGridVisibleModeForScreenshot = null;

        protected bool currentlyInScreenshotMode = false;

        /// <summary>
        /// Readiness conditions for the node base: the environment prefab must be assigned and the
        /// selection callback must be set.
        /// </summary>
        protected override bool[] EverythingIsReadyForInit() =>new[]
            { SceneEnvironmentPrefab != null, OnSelectedProductsChanged != null};

        protected override void Initialize()
        {
            // The input system is kept in a field so that OnDestroy unsubscribes from the same
            // instance it subscribed to.
            inputSystem = Core_old.InputSystem;
            inputSystem.OnPointerEvent += OnInputEvent;
            Root.Root.CameraController.Mover.DocumentViewMode.OnValueChanged += OnDocumentViewModeChanged;
            Root.Root.OpenedDocument.DocumentDimensions.OnValueChanged += OnDocumentDimensionsChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Mirrors the three subscriptions made in Initialize, so no handler is left pointing
            // at a destroyed node.
            inputSystem.OnPointerEvent -= OnInputEvent;
            Root.Root.CameraController.Mover.DocumentViewMode.OnValueChanged -= OnDocumentViewModeChanged;
            Root.Root.OpenedDocument.DocumentDimensions.OnValueChanged -= OnDocumentDimensionsChanged;
        }

        /// <summary>
        /// Replaces the scene contents with the given product data. onComplete runs after every
        /// product has either spawned or failed, or at once when the array is null or empty.
        /// </summary>
        public void LoadDocument(ProductData[] products, Action onComplete)
        {
            ExecuteAfterInitialization(() =>
            {
                // Clears the old products and selection before the memory cache and the new spawn,
                // so nothing from the previous document stays registered.
                DestroyProductsOnScene();

                Root.Root.Data.ClearMemoryCache();

                if (products != null && products.Length > 0)
                {
                    LogHelper.Collector.LogInfo(this, $"loading {products.Length} products");
                    SpawnProducts(products).Always(onComplete);
                }
                else
                {
                    onComplete();
                }
            });

            // Runs at once, outside the deferred block. UpdateDocumentOptions defers its own work
            // through ExecuteAfterInitialization in the same way.
            UpdateDocumentOptions();
        }

        /// <summary>
        /// Starts one prefab load per product and returns a promise that completes when all of them
        /// have settled. groupId, when given, overrides every product's stored group, as paste does
        /// to put the copies into one new group.
        /// </summary>
        private IPromise SpawnProducts(IEnumerable<ProductData> products, int? groupId = null)
        {
            var bunchOfPromises = new List<IPromise>();
            foreach (var product in products)
            {
                // One deferred per product. Both the success and the failure path resolve it, so
                // Deferred.All completes even when some prefabs are missing.
                var productPromise = Deferred.GetFromPool();
                bunchOfPromises.Add(productPromise);

                GetProductPrefab(product.baseProductId).Done(prefab =>
                {
                    var newProduct = new Product(product, prefab);
                    newProduct.groupId = groupId != null ? (int)groupId : product.groupId;
                    
                    AddProduct(newProduct);
                    // The per-product promise resolves only after the product reports
                    // initialization, not merely when its prefab has arrived.
                    newProduct.CallMeWhenInitialized(() =>
                    {
                        productPromise.Resolve();
                    });
                })
                .Fail(ex =>
                    {
                        LogMissingProduct(ex, product);
                    
                        productPromise.Resolve();
                    });
            }

            var promise = Deferred.All(bunchOfPromises);

            // Pending clip-on and smart clamp links are resolved only after every product exists,
            // because a link can point at a product spawned later in the same batch.
            promise.Done(() =>
            {
                ClipOnController.ResolvePendingStuckLinks();
                ProductControllerOptionSmartClamp.ResolvePendingSurfaceLinks();
            });

            return promise;
        }

        /// <summary>
        /// Looks up a readable name for the missing base product by comparing its id string against
        /// the prefab lister entries, and falls back to the id string when no entry matches or the
        /// name is empty. The user then sees the incompatible-product message with that name.
        /// </summary>
        private void LogMissingProduct(Exception ex, ProductData product)
        {
            PrefabsLister prefabsLister = Root.Root.LocalResources.GetScriptableObject<BelnoMex.Products.PrefabsLister>();
            string baseProductIdString = product.baseProductId.ToString();
            string productName = null;
            foreach (var prefabsListerProduct in prefabsLister.Products)
            {
                if (String.Equals(prefabsListerProduct.id, baseProductIdString))
                {
                    productName = prefabsListerProduct.name;
                    break;
                }
            }

            if (String.IsNullOrEmpty(productName))
            {
                productName = baseProductIdString;
            }
            
            LogHelper.Collector.LogError(this, $"Unable to find product with BaseProductID: {product.baseProductId}: {ex}");
            Core_old.GetUIRoot().ShowMessageOK(LocalizationKey.IncompatibleProduct, productName);
        }

        #region COMMANDS_INTERFACE
        /// <summary>
        /// Returns true when the command belongs to the scene and has been run, so the caller can
        /// stop routing it. Any other command returns false with no effect.
        /// </summary>
        internal bool TryHandleCommand(InputConfig.Command command)
        {
            switch (command)
            {
                case InputConfig.Command.Copy:
                    CopyToClipboard();
                    return true;
                case InputConfig.Command.Paste:
                    PasteFromClipboard();
                    return true;
                case InputConfig.Command.DeleteSelectedGroup:
                    DeleteSelectedGroup();
                    return true;
                case InputConfig.Command.SelectAll:
                    SelectAll();
                    return true;
                case InputConfig.Command.GroupUngroup:
                    GroupUngroup();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies the data of the selected products. When there is no selection, or the selection
        /// has no products, the clipboard is cleared instead, so an old copy is not pasted later.
        /// </summary>
        private void CopyToClipboard()
        {
            if (selectedGroup != null)
            {
                var productsList = selectedGroup.GetProductsData();
                if (productsList.Count > 0)
                {
                    var data = new ClipboardContent(productsList);
                    Root.Root.Clipboard.Set(data);
                    return;
                }
            }
            Root.Root.Clipboard.Clear();
        }

        /// <summary>
        /// Pastes according to the clipboard content type. Products are cloned into a new group and
        /// selected. Artboard elements and images are applied to every product in the current
        /// selection, and do nothing without one.
        /// </summary>
        private void PasteFromClipboard()
        {
            if (Root.Root.Clipboard.TryGet(out ClipboardContent data))
            {
                switch (data.type)
                {
                    case ClipboardContent.Type.Product:
                        if (data.products.Count > 0)
                        {
                            // Undo state is recorded before anything is spawned, so one undo
                            // removes the whole pasted group.
                            Core.UndoHistory.RememberState();
                            var groupId = GetNextFreeGroupID();

                            var productsCopy = ProductCloneUtility.CloneProducts(data.products);

                            SpawnProducts(productsCopy, groupId).Done(() =>
                            {
                                CreateSelectionBoxForGroupId(groupId, false);
                                // After the spawn completes, the pasted group is selected and
                                // moved one unit along world +z from its center, so the copy does
                                // not sit exactly on the original.
                                selectedGroup.SetPosition(selectedGroup.center + Vector3.forward);
                            });
                        }
                        break;

                    case ClipboardContent.Type.ArtboardElement:
                        if (selectedGroup != null)
                        {
                            foreach (var product in selectedGroup.products)
                            {
                                product.AddArtboardElements(data.artboardElements);
                            }
                        }
                        break;

                    case ClipboardContent.Type.Image:
                        if (selectedGroup != null)
                        {
                            // The image is created and posted once. All selected products then
                            // share the same artboard element, but each gets its own list.
                            var imageData = Image.Create(data.texture);
                            Root.Root.Data.Images.Post(imageData);
                            var artboardElement = SceneControllers.Helpers.ToArtboardElement(imageData.id, data.texture);

                            foreach (var product in selectedGroup.products)
                            {
                                var artboardElements = new List<ArtboardElement>();
                                artboardElements.Add(artboardElement);
                                product.AddArtboardElements(artboardElements);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a single selection over every scene product, whatever their groups, then adds the
        /// rotation, scale and move handles.
        /// </summary>
        private void SelectAll()
        {
            CreateSelectionBoxForProducts(sceneProducts, false);
            SetSelectionWidgetsState(true);
        }
        #endregion //COMMANDS_INTERFACE

        #region DOCUMENT_OPTIONS_HANDLING
        void OnDocumentDimensionsChanged(Vector3 docSize)
        {
            UpdateDocumentOptions();
        }

        /// <summary>
        /// Rebuilds the environment, the drag borders and the floor from the opened document's
        /// dimensions and the floor settings. The work waits for initialization, and the floor
        /// controller is looked up when the call is made.
        /// </summary>
        public void UpdateDocumentOptions()
        {
            var floorController = Core.SceneInstance<BelnoMex.Scene.Floor.Controller>.Get();

            ExecuteAfterInitialization(() =>
            {
                // Camera sticking is released first, because the scene bounds the camera was stuck
                // to may be about to change.
                Root.Root.CameraController.Mover.UnstickFromSelection();

                if (!environmentInstance)
                {
                    CreateEnvironment();
                }

                documentDimensions = Root.Root.OpenedDocument.DocumentDimensions.Value;

                // Example: a document 4 wide in x and 3 deep in z with margin m gives
                // sceneBordersRect from (-2-m, -1.5-m) to (2+m, 1.5+m).
                var halfDimensionX = documentDimensions.x * 0.5f + Defaults.MaxDraggingDistanceOutFromScene;
                var halfDimensionZ = documentDimensions.z * 0.5f + Defaults.MaxDraggingDistanceOutFromScene;
                sceneBordersRect = Rect.MinMaxRect(-halfDimensionX, -halfDimensionZ, halfDimensionX, halfDimensionZ);

                var floorActive = floorController.GetFloorEnabled();

                // Scene edges are created when the floor is enabled and missing, and destroyed
                // when it is disabled but present. Once created, their grid state is applied
                // straight away.
                if (sceneFloorController == null && floorActive != false)
                {
                    sceneFloorController = SceneFloorController.CreateSceneEdges();
                    UpdateFloorGrid();
                }
                else if (sceneFloorController != null && !floorActive)
                {
                    sceneFloorController.DestroySceneEdges();
                    sceneFloorController = null;
                }

                // Runs after the create or destroy step above, so sceneFloorController is present
                // whenever the floor is active. The edges take the measurement unit length as
                // thickness.
                if (floorActive)
                {
                    var floorThickness = Core.MetaController.GetMeasurementUnitLength();
                    sceneFloorController.UpdateSceneEdges(Root.Root.OpenedDocument.DocumentDimensions.Value,
                        floorController.GetFloorMaterial(), floorThickness, floorController.GetFloorEnabled());
                }
            });            
        }
        #endregion //DOCUMENT_OPTIONS_HANDLING

        /// <summary>
        /// Tears down the environment, the floor edges and all products together with the
        /// selection.
        /// </summary>
        public void DestroyAll()
        {   
            DestroyEnvironment();
            if (sceneFloorController)
            {
                sceneFloorController.DestroySceneEdges();
                sceneFloorController = null;
            }
            DestroyProductsOnScene();
        }

        #region INTERACTIONS
        /// <summary>
        /// Spawns a single product at the origin in a new group, then moves that group to the
        /// best-scoring random spot. Dragging, when requested, and the undo snapshot both wait
        /// until the product's options hold values.
        /// </summary>
        public void AddProductToScene(Guid productId, float startRotation, bool withInstantPositioning)
        {
            GetProductPrefab(productId).Done(prefab =>
            {
                Product product = new Product(productId, prefab, Vector3.zero, startRotation, KeyValuePairs.Empty);
                product.groupId = GetNextFreeGroupID();
                
                AddProduct(product);

                var group = GetGroupById(product.groupId);

                var newPosition = GetBestPosition(product, group);
                group.SetPosition(newPosition);

                if (withInstantPositioning)
                {
                    // The mode is set at once so that input in the meantime is not handled as
                    // camera movement before dragging really starts.
                    currentInputMode = InputModes.DelayedDragStarted;
                    StartCoroutine(WaitForProductDataApplyAndStart(group, () => StartDragging(group)));
                }

                // The undo snapshot is taken only after the options are applied, so the recorded
                // state includes them.
                StartCoroutine(WaitForProductDataApplyAndStart(group, () =>
                {
                    Core.UndoHistory.RememberState();
                }));
            });
        }

        /// <summary>
        /// Tries 100 random points inside the borders, moving the group to each, and keeps the
        /// first point with the highest score. The group is left at the last candidate, so the
        /// caller has to set the returned position.
        /// </summary>
        Vector3 GetBestPosition(Product product, ProductsGroup group)
        {
            float bestRatio = float.MinValue;
            Vector3 bestPosition = Vector3.zero;

            var newProductHeight = group.bounds.size.y;
            var floorObstacleOffset = 0.5f * (group.bounds.size.x + group.bounds.size.z);
            var bestDistance = Root.Root.CameraController.Mover.GetBestViewDistance(newProductHeight);
            var cameraPosition = Root.Root.CameraController.Mover.GetCurrentPosition();
            var cameraRight = Root.Root.CameraController.Mover.GetGroundRight();

            const int attemptsCount = 100;

            for (int i = 0; i < attemptsCount; ++i)
            {
                var randomCandidatePosition = GetRandomPointInsideSceneBorders();

                group.SetPosition(randomCandidatePosition);

                float ratio = 0f;

                // Overlapping any other scene product costs a full point, more than the 0.5 the
                // distance term can give, so a clear spot is normally preferred.
                bool overlapsExistingProducts = IntersectsWithOtherProducts(product);
                if (overlapsExistingProducts)
                {
                    ratio += -1;
                }

                // The distance term is 0.5 at the camera's best viewing distance and falls
                // linearly to 0 at a deviation of one best distance. Example: best distance 10 and
                // actual distance 15 gives (1 - 0.5) * 0.5 = 0.25.
                var distanceFromCamera = Vector3.Distance(cameraPosition, randomCandidatePosition) - bestDistance;
                ratio += Mathf.Clamp01(1 - Mathf.Abs(distanceFromCamera / bestDistance)) * 0.5f;

                // Nine samples: h runs from -1 to 1 along camera right, offset by the average of
                // the group's x and z size, and v runs from 0 to 2, at heights 0, half and full
                // product height. Each visible sample adds 1/9.
                const int horizontalSamples = 3;
                const int verticalSamples = 3;
                for (int h = -(horizontalSamples / 2); h <= (horizontalSamples / 2); ++h)
                {
                    for (int v = 0; v <= verticalSamples - 1; ++v)
                    {
                        var samplePoint = randomCandidatePosition + cameraRight * floorObstacleOffset * h + new Vector3(0f, newProductHeight * 0.5f, 0f) * v;
                        var samplePointVisible = Root.Root.CameraController.WorldPointWithinCameraView(samplePoint);
                        if (samplePointVisible)
                        {
                            // A sample inside the view still counts as hidden when the first thing
                            // the line from the camera hits belongs to a different object. A hit
                            // on the new product's own colliders keeps it visible, and no hit at
                            // all keeps it visible too.
                            if (Physics.Linecast(cameraPosition, samplePoint, out RaycastHit hitInfo))
                            {
                                samplePointVisible = hitInfo.collider.transform.IsChildOf(product.SceneInstance.transform);
                            }
                        }

                        if (samplePointVisible)
                        {
                            ratio += 1f / ((horizontalSamples) * (verticalSamples));
                        }
                    }
                }

                // A strict comparison, so on equal scores the earlier candidate wins.
                if (ratio > bestRatio)
                {
                    bestRatio = ratio;
                    bestPosition = randomCandidatePosition;
                }
            }
            return bestPosition;
        }

        /// <summary>
        /// Polls once per frame until no option of any product in the group has an unset value,
        /// then runs the action once. If that never happens, the coroutine keeps polling.
        /// </summary>
        private IEnumerator WaitForProductDataApplyAndStart(ProductsGroup productsWeShouldWaitFor, Action whatToStartOnDone)
        {
            while (true)
            {
                if (productsWeShouldWaitFor.products.TrueForAll(p => p.SceneInstance.AllOptions.TrueForAll(x => !x.HasUnsetValue)))
                {
                    whatToStartOnDone();
                    break;
                }

                yield return null;
            }
        }
        #endregion //INTERACTIONS
        /// <summary>
        /// Clears artboard content on every scene product.
        /// </summary>
        public void ClearAllArtboards()
        {
            sceneProducts.ForEach(p => p.ClearAllArtboards());
        }

        /// <summary>
        /// Builds the data to be saved. Before any data is gathered, the live product controllers
        /// are checked for a smart clamp roof below the floor, and in that case the save is refused
        /// with an InvalidOperationException.
        /// </summary>
        public ProductData[] GetDocumentProductsAsCacheInputs()
        {
            List<ProductController> liveControllers = new List<ProductController>(sceneProducts.Count);
            for (int i = 0; i < sceneProducts.Count; i++)
            {
                // Products whose scene instance has been destroyed are left out of the integrity
                // check only. The data list below is still built from every entry in
                // sceneProducts.
                if (sceneProducts[i].SceneInstance != null)
                {
                    liveControllers.Add(sceneProducts[i].SceneInstance);
                }
            }

            if (SmartClampSceneIntegrity.TryFindFirstSmartClampRoofBelowFloor(liveControllers, out var failureReason))
            {
                string message = "[SmartClamp] Refusing to save document with invalid SmartClamp roof state: " + failureReason;
                Debug.LogError(message, null);
                throw new InvalidOperationException(message);
            }

            List<ProductData> result = new List<ProductData>();
            sceneProducts.ForEach(p => result.Add(p.GetProductdData()));

            // When the local test tools setting asks for it, an extra product with group id -1 at
            // the origin is appended to the saved data.
            if (Root.Root.LocalCache.Typed.TryLoad(out TestTools testTools) && testTools.addExtraProductOnDocumentSave)
            {
                result.Add(new ProductData()
                {
                    baseProductId = Guid.Parse(testTools.productIdToAddOnDocumentSave),
                    groupId = -1,
                    id = Guid.NewGuid(),
                    position = Vector3.zero,
                    options = KeyValuePairs.Empty,
                    rotation = 0
                });
            }
            
            return result.ToArray();
        }

        /// <summary>
        /// Each product adds its own entries to a shared dictionary, which is keyed by product id,
        /// model asset id and metadata asset id and holds ushort counts.
        /// </summary>
        public Dictionary<(Guid productId, Guid? modelAssetId, string metaDataAssetId), ushort> GetDocumentProductsAndOptionsCount()
        {
            Dictionary<(Guid productId, Guid? modelAssetId, string metaDataAssetId), ushort> allProductsAndOptions = new Dictionary<(Guid productId, Guid? modelAssetId, string metaDataAssetId), ushort>();
            sceneProducts.ForEach(p => p.AddProductsAndOptionsCount(allProductsAndOptions));
            return allProductsAndOptions;
        }

        /// <summary>
        /// Null removes the override, and the view mode then decides the grid in screenshot mode.
        /// </summary>
        public void SetManualGridVisibleModeForScreenshot(bool? gridVisible)
        {
            manualGridVisibleModeForScreenshot = gridVisible;
            UpdateFloorGrid();
        }

        #region TECH_STUFF

        private void OnDocumentViewModeChanged(DocumentViewMode documentViewMode)
        {
            UpdateFloorGrid();
        }

        /// <summary>
        /// Grid rules, in order: doc viewer mode always hides it; in screenshot mode a manual
        /// override wins, otherwise the grid shows only in orthographic view; outside screenshot
        /// mode it always shows. Nothing happens while there is no floor controller.
        /// </summary>
        private void UpdateFloorGrid()
        {
            if (sceneFloorController)
            {
                if (Core_old.GetConfiguration().DocViewerMode)
                {
                    sceneFloorController.SetGridEnabled(false);
                    return;
                }

                if (currentlyInScreenshotMode)
                {
                    if (manualGridVisibleModeForScreenshot != null)
                    {
                        sceneFloorController.SetGridEnabled((bool)manualGridVisibleModeForScreenshot);
                        return;
                    }

                    if (Root.Root.CameraController.Mover.DocumentViewMode.Value == DocumentViewMode.Orthographic)
                    {
                        sceneFloorController.SetGridEnabled(true);
                        return;
                    }

                    sceneFloorController.SetGridEnabled(false);
                }
                else
                {
                    sceneFloorController.SetGridEnabled(true);

                }


            }
        }

        /// <summary>
        /// An absolute rotation takes precedence over a delta. The selection list is sent even when
        /// nothing is selected, and in that case the listener receives null.
        /// </summary>
        public void RotateSelectedGroup(float? newRotation, float? deltaRotation, bool isCommandFromOptionsMenu)
        {
            if (selectedGroup != null)
            {
                if (newRotation != null)
                {
                    selectedGroup.SetRotation((float)newRotation);
                }
                else if (deltaRotation != null)
                {
                    selectedGroup.Rotate((float)deltaRotation);
                }
            }
            SendSelectedProductsList(false, isCommandFromOptionsMenu);
        }

        /// <summary>
        /// Turns a screen drag into a scalar scale step along the grabbed handler's axis. The
        /// ground offset of the drag is projected onto the handler's forward direction.
        /// </summary>
        private void ScaleSelectedGroup(Vector2 screenDelta)
        {
            var groundOffset = Root.Root.CameraController.Mover.ScreenOffsetToGroundOffset(screenDelta);

            var scalerForwardDir = scaleHandlerCurrentlyGrabbed.GetForwardDirection();
            // A vertical scaler has no useful ground direction, so the camera's ground forward,
            // scaled by the y part of the handler's direction, is used instead. Dragging toward or
            // away from the view then scales the height.
            if (scaleHandlerCurrentlyGrabbed.IsVerticalScaler)
            {
                scalerForwardDir = Root.Root.CameraController.Mover.GetGroundForward() * scalerForwardDir.y;
            }

            var deltaScale = Vector3.Dot(scalerForwardDir.normalized, groundOffset);

            Vector3? oppositeScalingHandlerPosition = null;
            // In scale-from-center mode the opposite handler's position is passed along; otherwise
            // null is passed.
            if (Root.Root.InputManager.GetMode(InputConfig.Mode.ScaleFromCenter).Value)
            {
                oppositeScalingHandlerPosition = scaleHandlerCurrentlyGrabbed.GetOppositeHandlerPosition();
            }

            selectedGroup.Scale(deltaScale * scaleHandlerCurrentlyGrabbed.Axis, oppositeScalingHandlerPosition);

            SendSelectedProductsList(false, false);
        }

        /// <summary>
        /// Wraps the products bank's prefab promise in a new deferred, passing the prefab on
        /// success and the exception on failure.
        /// </summary>
        private IPromise<GameObject> GetProductPrefab(Guid productId)
        {
            var prefInstancePromise = new Deferred<GameObject>();
       
            Core_old.GetProductsBank().GetProductPrefab(productId)
                .Done(prefabGameObject =>
                {
                    prefInstancePromise.Resolve(prefabGameObject);
                })
                .Fail(ex => prefInstancePromise.Reject(ex));

            return prefInstancePromise;
        }

        #endregion //TECH_STUFF
        #region TRANSFORMATION
        /// <summary>
        /// Handle-based move. A vertical mover turns the forward part of the drag's ground offset
        /// into vertical movement. Any other mover projects the offset onto the handle's forward
        /// direction and moves along it. Border clamping is not applied on this path.
        /// </summary>
        private void MoveSelectedGroup(Vector2 screenDelta)
        {
	        var towardsViewerOffset = Root.Root.CameraController.Mover.ScreenOffsetToGroundOffset(screenDelta);

	        if (moveHandlerCurrentlyGrabbed.IsVerticalMover)
	        {
		        var delta = Vector3.Dot(
			        Root.Root.CameraController.Mover.GetGroundForward(),
			        towardsViewerOffset);

		        selectedGroup.Translate(delta * Vector3.up);
	        }
	        else
	        {
		        var towardsElementForward = moveHandlerCurrentlyGrabbed.ForwardDirection;
		        var delta = Vector3.Dot(towardsElementForward.normalized, towardsViewerOffset);

		        selectedGroup.Translate(delta * towardsElementForward);
	        }

	        SendSelectedProductsList(false, false);
        }

        /// <summary>
        /// Entry point for every pointer event. Any exception is logged here and not rethrown, so
        /// the input system's loop keeps running.
        /// </summary>
        public void OnInputEvent(PointerEventTypes pointerEventType, PointerEventData pointerEventData)
        {
            try
            {
                // Dead products must be removed first, because the hit test below reads
                // SceneInstance.transform on every remaining product.
                ClearDeadProducts();

                // The smart clamp targeting picker may take the event for itself, and then the
                // scene ignores it completely, including the pressed-pointer bookkeeping.
                if (SmartClampTargetingPicker.TryConsumeScenePointerEvent(pointerEventType, pointerEventData))
                {
                    return;
                }

                RemoveThisPointerFromKnownPressed(pointerEventType, pointerEventData);
                var sceneHitInfo = GetSceneHitInfo(pointerEventData.position);
                HandlePointerEvent(pointerEventType, pointerEventData, sceneHitInfo);
            }
            catch (Exception exception)
            {
                LogHelper.Collector.LogException(exception);
            }
        }

        private void ClearDeadProducts()
        {
            // The index is stepped back after each removal so that the element shifted into slot i
            // is checked as well.
            for (int i = 0; i < sceneProducts.Count; ++i)
            {
                if (sceneProducts[i].SceneInstance == null)
                {
                    Debug.LogError("scene instance for " + sceneProducts[i].BasePrefab.name + " is destroyed, removing product from scene...");
                    sceneProducts.RemoveAt(i);
                    --i;
                }
            }
        }

        /// <summary>
        /// Hit priority is rotation ring, then scale handler, then move handler, then any product
        /// whose hierarchy contains the collider. In doc viewer mode, or when nothing is hit, every
        /// field is left empty.
        /// </summary>
        private SceneHitInfo GetSceneHitInfo(Vector2 screenPos)
        {
            if (!Core_old.GetConfiguration().DocViewerMode)
            {
                if (Root.Root.CameraController.Raycast(screenPos, out RaycastHit hitInfo))
                {
                    SceneHitInfo result = new SceneHitInfo(){collider = hitInfo.collider};

                    result.rotationRing = hitInfo.transform.GetComponentInParent<RotationRing>();
                    if (result.rotationRing != null)
                    {
                        result.product = sceneProducts.Find(x => x.SceneInstance == result.rotationRing.Owner);
                        if (result.product != null)
                        {
                            return result;
                        }
                        // A handle whose owner is no longer a scene product causes all handles of
                        // that kind to be destroyed, and the test then falls through to the next
                        // kind.
                        Debug.LogError("rotation ring clicked but it's owner not found, destroying ring...");
                        DestroyAllRotationRings();
                        result.rotationRing = null;
                    }

                    result.scaleHandler = hitInfo.transform.GetComponentInParent<ScaleHandler>();
                    if (result.scaleHandler != null)
                    {
                        result.product = sceneProducts.Find(x => x.SceneInstance == result.scaleHandler.Owner);
                        if (result.product != null)
                        {
                            return result;
                        }
                        Debug.LogError("scale handler clicked but it's owner not found, destroying handler...");
                        DestroyAllScaleHandlers();
                        result.scaleHandler = null;
                    }

                    result.moveHandler = hitInfo.transform.GetComponentInParent<MoveHandler>();
                    if (result.moveHandler != null)
                    {
                        result.product = sceneProducts.Find(x => x.SceneInstance == result.moveHandler.Owner);
                        if (result.product != null)
                        {
                            return result;
                        }
                        Debug.LogError("move handler clicked but it's owner not found, destroying handler...");
                        DestroyAllMoveHandlers();
                        result.moveHandler = null;
                    }

                    result.product = sceneProducts.Find(x => hitInfo.collider.transform.IsChildOf(x.SceneInstance.transform));
                    return result;
                }
            }
            return new SceneHitInfo();
        }

        /// <summary>
        /// The stored entry for this pointer is replaced with the current event data. It is kept
        /// while the pointer is Down or dragging, or was already held, and removed on Up or
        /// EndDrag.
        /// </summary>
        private void RemoveThisPointerFromKnownPressed(PointerEventTypes pointerEventType, PointerEventData pointerEventData)
        {
            var wasPressed = pressedTaps.RemoveAll(x => x.pointerId == pointerEventData.pointerId) > 0;
            if ((wasPressed || pointerEventType == PointerEventTypes.Down || pointerEventType == PointerEventTypes.Drag) && pointerEventType != PointerEventTypes.Up && pointerEventType != PointerEventTypes.EndDrag)
            {
                pressedTaps.Add(pointerEventData);
            }
        }

        /// <summary>
        /// EndDrag is handled like a Click, so releasing a camera drag over empty space also clears
        /// the selection through HandleClick.
        /// </summary>
        private void HandlePointerEvent(PointerEventTypes pointerEventType, PointerEventData pointerEventData, SceneHitInfo hitInfo)
        {
            switch (pointerEventType)
            {
                case PointerEventTypes.Down:
                    HandlePointerDown(hitInfo);
                    break;

                case PointerEventTypes.Up:
                    HandlePointerUp(hitInfo);
                    break;

                case PointerEventTypes.DoubleClick:
                    HandleDoubleClick(hitInfo);
                    break;

                case PointerEventTypes.Scroll:
                    HandleScroll(pointerEventData);
                    break;

                case PointerEventTypes.Drag:
                    HandleDrag(pointerEventData);
                    break;

                case PointerEventTypes.LongTap:
                    HangleLongTap(hitInfo);
                    break;

                case PointerEventTypes.Click:
                case PointerEventTypes.EndDrag:
                    HandleClick(hitInfo);
                    break;

                default:
                    break;
            }
        }

        private void HandlePointerDown(SceneHitInfo hitInfo)
        {
            // A second pointer going down cancels whatever interaction is running, so two fingers
            // go to camera pan and pinch zoom instead.
            if (pressedTaps.Count > 1)
            {
                EndSelectedGroupTransformVisualSuppression();
                currentInputMode = InputModes.None;
                return;
            }

            // A Down starts something only from the None mode and only over a product. Ring, scale
            // and move handles each keep their own kind and destroy the other two.
            if (currentInputMode == InputModes.None)
            {
                if (hitInfo.product != null)
                {
                    if (hitInfo.rotationRing)
                    {
                        currentInputMode = InputModes.RotatingSelectedGroup;
                        DestroyAllScaleHandlers();
                        DestroyAllMoveHandlers();
                        BeginSelectedGroupTransformVisualSuppression(ProductController.TransformVisualSuppressionMode.Rotate);
                    }
                    else if (hitInfo.scaleHandler)
                    {
                        currentInputMode = InputModes.ScalingSelectedGroup;
                        DestroyAllRotationRings();
                        DestroyAllMoveHandlers();
                        scaleHandlerCurrentlyGrabbed = hitInfo.scaleHandler;
                        BeginSelectedGroupTransformVisualSuppression(ProductController.TransformVisualSuppressionMode.Scale);
                    }
                    else if (hitInfo.moveHandler)
                    {
                        currentInputMode = InputModes.MovingSelectedGroup;
                        DestroyAllRotationRings();
                        DestroyAllScaleHandlers();
                        moveHandlerCurrentlyGrabbed = hitInfo.moveHandler;
                        BeginSelectedGroupTransformVisualSuppression(ProductController.TransformVisualSuppressionMode.Move);
                    }
                    else if (Root.Root.InputManager.GetMode(InputConfig.Mode.AddMultipleToSelection).Value)
                    {
                        if (selectedGroup != null && hitInfo.product != null)
                        {
                            var products = new List<Product>(selectedGroup.products);
                            //remove old selection
                            if (selectedGroup.products.Contains(hitInfo.product))
                            {
                                products.RemoveAll(x => x.groupId == hitInfo.product.groupId);
                            }
                            else
                            {
                                products.AddRange(sceneProducts.FindAll(x => x.groupId == hitInfo.product.groupId));
                            }

                            HideAllSelectionBoxes(false);

                            if (products.Count > 0)
                            {
                                CreateSelectionBoxForProducts(products, false);
                                SetSelectionWidgetsState(true);
                            }
                        }
                    }
                    else if (!Root.Root.CameraController.Mover.StickToSelectionMode.Value)
                    {
                        if (Root.Root.InputManager.GetMode(InputConfig.Mode.CopyGroupOnDragging).Value)
                        {
                            CopyGroupAndDrag(hitInfo.product.groupId, Vector3.zero);
                        }
                        else if (selectedGroup != null && selectedGroup.products.Contains(hitInfo.product))
                        {
                            StartDragging(selectedGroup);
                        }
                        else
                        {
                            hitInfo.product.NotifyAboutDragStart(hitInfo.collider);
                            StartDragging(GetGroupById(hitInfo.product.groupId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new ProductsGroup over the products with this id each time it is called. The
        /// list is empty when no product uses the id.
        /// </summary>
        private ProductsGroup GetGroupById(int groupId)
        {
            return new ProductsGroup(sceneProducts.FindAll(x => x.groupId == groupId));
        }

        /// <summary>
        /// Ends the running interaction. Every pointer up then resets the mode and records an undo
        /// snapshot, whatever the mode was.
        /// </summary>
        private void HandlePointerUp(SceneHitInfo hitInfo)
        {
            if (currentInputMode == InputModes.DraggingGroupHandler)
            {
                // Dropping a group link onto a product of another group moves every product of
                // that group into the source group, then selects the merged group with its drag
                // handlers.
                if (hitInfo.product != null && sourceLinkGroupId.HasValue && hitInfo.product.groupId != sourceLinkGroupId.Value)
                {
                    var destinationGroupId = sourceLinkGroupId.Value;
                    var donorGroupId = hitInfo.product.groupId;

                    SetProductsGroup(destinationGroupId, sceneProducts.FindAll(x => x.groupId == donorGroupId));

                    HideAllSelectionBoxes(false);
                    CreateSelectionBoxForGroupId(destinationGroupId, true);
                    DestroyAllHandlers();
                }
            }
            else if (currentInputMode == InputModes.DraggingSelectedGroup)
            {
                {
                    // On drop, the group is stacked onto whatever lies beneath it and the snap is
                    // applied for real, before dragging is ended and the handles are rebuilt.
                    StackNow();
                    RefreshSnapIndicators(true);
                    selectedGroup.DragFinished();
                    Core.SnappingController.ProductsMovingFinished();
                    EndSelectedGroupTransformVisualSuppression();
                    SetSelectionWidgetsState(true);
                }
            }
            else if (currentInputMode == InputModes.RotatingSelectedGroup)
            {
                EndSelectedGroupTransformVisualSuppression();
                CreateScaleHandlers(selectedGroup);
                CreateMoveHandlers(selectedGroup);
            }
            else if (currentInputMode == InputModes.ScalingSelectedGroup)
            {
                EndSelectedGroupTransformVisualSuppression();
                CreateRotationRing(selectedGroup);
                CreateMoveHandlers(selectedGroup);
            }
            else if (currentInputMode == InputModes.MovingSelectedGroup)
            {
                EndSelectedGroupTransformVisualSuppression();
                CreateScaleHandlers(selectedGroup);
                CreateRotationRing(selectedGroup);
            }

            currentInputMode = InputModes.None;
            Core.UndoHistory.RememberState();
        }

        /// <summary>
        /// Only rewrites the ids. The caller must rebuild the selection afterwards.
        /// </summary>
        private static void SetProductsGroup(int groupId, List<Product> products)
        {
            products.ForEach(x => x.groupId = groupId);
        }

        private void HandleDoubleClick(SceneHitInfo hitInfo)
        {
            if (!Root.Root.CameraController.Mover.StickToSelectionMode.Value && hitInfo.product != null)
            {
                Root.Root.CameraController.Mover.FocusOn(GetGroupById(hitInfo.product.groupId));
            }
        }

        private void HandleScroll(PointerEventData pointerEventData)
        {
            // Zoom factor is (1 / (1 + s)) raised to the scroll amount. With s = 0.1, one step of
            // +1 gives about 0.909 and -1 gives 1.1.
            Root.Root.CameraController.Mover.MakeDeltaZoom(Mathf.Pow(1f / (1f + Defaults.MouseScrollSensitivity), pointerEventData.scrollDelta.y));
        }

        private void HandleDrag(PointerEventData pointerEventData)
        {
            switch (currentInputMode)
            {
                case InputModes.None:
                    // The delta is divided by the number of held pointers, so two fingers moving
                    // together count once. More than one pointer, or Left Shift, selects pan
                    // instead of rotation.
                    Root.Root.CameraController.Mover.RotateOrPan(pointerEventData.delta * (1f / pressedTaps.Count), pressedTaps.Count > 1 || Input.GetKey(KeyCode.LeftShift));

                    // Pinch zoom. The moving pointer's previous position is rebuilt by subtracting
                    // its delta, and the factor is the distance before this move divided by the
                    // distance after it. Example: 100 px apart growing to 120 px gives 100 / 120,
                    // about 0.83.
                    if (pressedTaps.Count == 2 && pressedTaps[0].button == pressedTaps[1].button)
                    {
                        var pos1 = pressedTaps[0].position;
                        var pos2 = pressedTaps[1].position;

                        if (pointerEventData == pressedTaps[0])
                        {
                            pos1 -= pointerEventData.delta;
                        }
                        if (pointerEventData == pressedTaps[1])
                        {
                            pos2 -= pointerEventData.delta;
                        }

                        var currentDist = Vector2.Distance(pos1, pos2);
                        var prevDist = Vector2.Distance(pressedTaps[0].position, pressedTaps[1].position);
                        var zoomDelta = currentDist / prevDist;

                        Root.Root.CameraController.Mover.MakeDeltaZoom(zoomDelta);
                    }
                    break;

                case InputModes.DraggingSelectedGroup:
                    if (selectedGroup != null)
                    {
                        // Whole-selection drags convert the screen delta to a ground offset and
                        // use the clamping Vector3 overload, then restack and refresh snap
                        // indicators without snapping yet.
                        MoveSelectedGroup(Root.Root.CameraController.Mover.ScreenOffsetToGroundOffset(pointerEventData.delta));
                        StackNow();
                        RefreshSnapIndicators(false);
                    }
                    break;

                case InputModes.RotatingSelectedGroup:
                    // The horizontal delta is truncated to whole pixels and negated. Example:
                    // delta.x 3.7 becomes -3 times the ring sensitivity.
                    var deltaRotation = -(int)pointerEventData.delta.x * Defaults.RotationRingSensivity;
                    RotateSelectedGroup(null, deltaRotation, false);
                    break;

                case InputModes.ScalingSelectedGroup:
                    ScaleSelectedGroup(pointerEventData.delta);
                    break;

                case InputModes.MovingSelectedGroup:
                    // A Vector2 screen delta selects the handle-based overload.
                    MoveSelectedGroup(pointerEventData.delta);
                    break;
            }
        }

        /// <summary>
        /// Long tap selects the tapped product's group together with the group-link drag handlers.
        /// It does nothing while the current selection spans several groups or the camera is stuck
        /// to the selection. An active group link drag keeps its mode.
        /// </summary>
        private void HangleLongTap(SceneHitInfo hitInfo)
        {
            if (hitInfo.product != null && !Root.Root.CameraController.Mover.StickToSelectionMode.Value)
            {
                if (selectedGroup != null && !selectedGroup.ProdctsBelongsToSingleGroup())
                {
                    return;
                }
                Core.SnappingController.ProductsMovingFinished();

                HideAllSelectionBoxes(false);
                CreateSelectionBoxForGroupId(hitInfo.product.groupId, true);
                DestroyAllHandlers();
                if (currentInputMode != InputModes.DraggingGroupHandler)
                {
                    EndSelectedGroupTransformVisualSuppression();
                    currentInputMode = InputModes.None;
                }
            }
        }

        /// <summary>
        /// Only a click on empty space with no interaction running has an effect: it clears the
        /// selection and notifies the listener, unless the camera is stuck to the selection.
        /// </summary>
        private void HandleClick(SceneHitInfo hitInfo)
        {
            if (currentInputMode == InputModes.None)
            {
                if (hitInfo.product == null)
                {
                    if (!Root.Root.CameraController.Mover.StickToSelectionMode.Value)
                    {
                        HideAllSelectionBoxes(true);
                        DestroyAllHandlers();
                    }
                }
            }
        }

        /// <summary>
        /// The indicators are refreshed on every call. The group moves by the snap result, through
        /// the clamping overload, and restacks only when withActualSnapping is set and the snapping
        /// controller reports a snap.
        /// </summary>
        private void RefreshSnapIndicators(bool withActualSnapping)
        {
            Core.SnappingController.RefreshSnapPointsIndicators(out bool shouldSnap, out Vector3 finalSnapPoint);
            if (withActualSnapping)
            {
                if (shouldSnap)
                {
                    MoveSelectedGroup(finalSnapPoint);
                    StackNow();
                }
            }
        }

        public void CopySelectedGroupAndDrag(PointerEventData pointerEventData)
        {
            // The pointer's offset from the screen center becomes a ground offset, so the copy
            // appears displaced from the selection's center by that amount.
            var oldOffset = pointerEventData.position - 0.5f * new Vector2(Screen.width, Screen.height);
            var newOffsetInWorld = Root.Root.CameraController.Mover.ScreenOffsetToGroundOffset(oldOffset);

            CopyGroupAndDrag(selectedGroup, newOffsetInWorld);
        }

        private void CopyGroupAndDrag(int groupId, Vector3 offsetFromOrigin)
        {
            CopyGroupAndDrag(GetGroupById(groupId), offsetFromOrigin);
        }

        /// <summary>
        /// Records undo, clones the group into a new group id, registers the clones and places
        /// them. Dragging the copy with forced snapping starts only after its options have all been
        /// applied.
        /// </summary>
        private void CopyGroupAndDrag(ProductsGroup origin, Vector3 offsetFromOrigin)
        {
            Core.UndoHistory.RememberState();

            var copy = origin.Copy();

            var newGroupId = GetNextFreeGroupID();
            copy.products.ForEach(p => p.groupId = newGroupId);

            foreach (var product in copy.products)
            {
                AddProduct(product);
            }

            copy.SetPosition(copy.center + offsetFromOrigin);

            currentInputMode = InputModes.DelayedDragStarted;
            StartCoroutine(WaitForProductDataApplyAndStart(copy, () => StartDragging(copy, true)));
        }

        /// <summary>
        /// Called from outside when a group link button is pressed. The link is completed or
        /// dropped on the next pointer up.
        /// </summary>
        public void GroupDraggableButtonTouched(int sourceGroupId)
        {
            currentInputMode = InputModes.DraggingGroupHandler;
            sourceLinkGroupId = sourceGroupId;
        }

        /// <summary>
        /// Toggles grouping for a selection of at least two products: one group is split so that
        /// each product gets its own id, and several groups are merged into one new id.
        /// </summary>
        public void GroupUngroup()
        {
            if (selectedGroup == null || selectedGroup.products.Count < 2)
            {
                return;
            }

            Core.UndoHistory.RememberState();

            if (selectedGroup.ProdctsBelongsToSingleGroup())
            {
                foreach (var product in selectedGroup.products)
                {
                    // Ids differ per product, because each assigned id is taken before the next
                    // search. Example: with groups 1 and 2 present and group 1 selected with two
                    // products, they get 3 and then 4.
                    product.groupId = GetNextFreeGroupID();
                }
            }
            else
            {
                var groupId = GetNextFreeGroupID();
                foreach (var product in selectedGroup.products) 
                {
                    product.groupId = groupId;
                }
            }

            SetSelectionWidgetsState(true);
        }

        /// <summary>
        /// Handles are always destroyed first. true rebuilds the selection box and all three handle
        /// kinds. false hides the box but keeps selectedGroup.
        /// </summary>
        public void SetSelectionWidgetsState(bool state)
        {
            DestroyAllHandlers();

            if (state)
            {
                if (selectedGroup != null)
                {
                    CreateSelectionBoxForGroup(selectedGroup, false);
                    CreateRotationRing(selectedGroup);
                    CreateScaleHandlers(selectedGroup);
                    CreateMoveHandlers(selectedGroup);
                }
            }
            else
            {
                HideAllSelectionBoxes(false, false);
            }
        }

        public void ScreenshotModeChanged(bool isScreenShotMode)
        {
            currentlyInScreenshotMode = isScreenShotMode;
            UpdateFloorGrid();
        }

        public void RemoveSelection()
        {
            HideAllSelectionBoxes(true);
        }

        /// <summary>
        /// Records undo, then removes and destroys every selected product. The listener is told the
        /// selection is empty, and unused assets are unloaded afterwards.
        /// </summary>
        public void DeleteSelectedGroup()
        {
            if (selectedGroup != null)
            {
                Core.UndoHistory.RememberState();
                EndSelectedGroupTransformVisualSuppression();
                foreach (var product in selectedGroup.products)
                {
                    sceneProducts.Remove(product);
                    Destroy(product.SceneInstance.gameObject);
                }
                DestroyAllHandlers();
                Core.SnappingController.ProductsMovingFinished();
                HideAllSelectionBoxes(false);
            }
            selectedGroup = null;

            SendSelectedProductsList(false, false);

            Resources.UnloadUnusedAssets();
        }

        public void OnSceneFloorArtboardNeeded(Action<ProductControllerOptionBannerMulti> callback)
        {
            // Waits until the floor controller exists, which requires UpdateDocumentOptions to
            // have run with the floor enabled, and then hands over its artboard controller.
            Common.Timers.Timers.WaitForTrue(() => sceneFloorController != null).Done(() => callback(sceneFloorController.ArtboardController));
        }

        public void OnSceneFloorMaterialSelectorNeeded(Action<ProductControllerOptionMaterialSwitcher> callback)
        {
            Common.Timers.Timers.WaitForTrue(() => sceneFloorController != null).Done(() => callback(sceneFloorController.MaterialSelector));
        }

        #endregion

        #region GROUPS_HANDLING

        /// <summary>
        /// Group dragging was conceptured with direct dragging in mind. It stretches a bunch of calls through several classes.
        /// Queued dragging may require some call duplication (to start/stop dragging in the right moment) or some new abstraction to make code look nice
        /// but I HAVE NO FORCE TO DO THIS ANYMORE.
        /// </summary>
        private void StartDragging(ProductsGroup group, bool forceSnapping = false)
        {
            // Selection changes only when the dragged group is a different instance, and it must
            // happen before the snap objects are built below, because those read selectedGroup.
            currentInputMode = InputModes.DraggingSelectedGroup;
            group.DragStarted();
            if (selectedGroup != group)
            {
                HideAllSelectionBoxes(true);
                CreateSelectionBoxForGroup(group, false);
            }

            group.BeginTransformVisualSuppression(ProductController.TransformVisualSuppressionMode.Move);
            DestroyAllHandlers();

            // Snap targets are built when forced or when any product in the group has snapping
            // enabled. Clip-on and smart clamp are applied only if some product uses them.
            if (forceSnapping || group.products.Exists(x => x.SceneInstance.SnappingEnabled))
            {
                Core.SnappingController.CreateSnapObjects(GetAllSelectedProducts());
            }
            if (group.products.Exists(x => x.SceneInstance.ClipOnEnabled))
            {
                group.ApplyClipOn(true);
            }
            if (group.products.Exists(x => x.SceneInstance.SmartClampEnabled))
            {
                group.ApplySmartClamp(true);
            }
        }

        /// <summary>
        /// A lazy iterator: selectedGroup is read when the sequence is enumerated, not when this
        /// method is called.
        /// </summary>
        private IEnumerable<ProductController> GetAllSelectedProducts()
        {
            foreach (var product in selectedGroup.products)
            {
                yield return product.SceneInstance;
            }
        }

        /// <summary>
        /// Moves the selection by a world offset. If the group center leaves sceneBordersRect, the
        /// group is put back at the nearest point on the rectangle and clip-on and smart clamp are
        /// applied again. Example: borders x in [-3, 3] and center x 3.5 gives center x 3.
        /// </summary>
        private void MoveSelectedGroup(Vector3 offsetToMoveProducts)
        {
            if (selectedGroup != null)
            {
                selectedGroup.Translate(offsetToMoveProducts);

                var center = selectedGroup.center;
                var allowedXZRectangle = sceneBordersRect;
                if (!allowedXZRectangle.Contains(new Vector2(center.x, center.z)))
                {
                    var desiredPosition = ClosestPointInsideSceneBorders(center);
                    selectedGroup.SetPosition(desiredPosition);
                    selectedGroup.ApplyClipOn(true);
                    selectedGroup.ApplySmartClamp(true);
                }
            }
        }

        private void StackNow()
        {
            if (selectedGroup != null)
            {
                // Moves the group down by the free space measured beneath it, so it rests on
                // whatever is below.
                selectedGroup.TranslateVertical(-selectedGroup.CheckUnoccupiedSpaceBeneathMe());
            }
        }

        /// <summary>
        /// With a selection, the listener gets the group, its product data, every product's
        /// options, a function returning the live center, and the bounds size. Without one, it gets
        /// null and false.
        /// </summary>
        private void SendSelectedProductsList(bool withHandlers, bool isCallbackAfterOptionsChanged)
        {
            if (selectedGroup != null)
            {
                var allOptions = new List<ProductControllerOptionBase>();
                foreach (var product in selectedGroup.products)
                {
                    allOptions.AddRange(product.SceneInstance.AllOptions);
                }

                var request = new ProductsSelectionPack(selectedGroup, selectedGroup.GetProductsData(), allOptions,
                    () => selectedGroup.center, selectedGroup.bounds.size, withHandlers, selectedGroup.ProdctsBelongsToSingleGroup());
                OnSelectedProductsChanged(request, isCallbackAfterOptionsChanged);
                return;
            }

            OnSelectedProductsChanged(null, false);
        }
        #endregion

        #region ECOLOGY

        /// <summary>
        /// Ends the selection first, then destroys the product instances that still exist, and
        /// empties the list. The listener is notified of the empty selection.
        /// </summary>
        private void DestroyProductsOnScene()
        {
            if (selectedGroup != null)
            {
                EndSelectedGroupTransformVisualSuppression();
                selectedGroup.Die();
                selectedGroup = null;
            }
            for (int i = 0; i < sceneProducts.Count; i++)
            {
                if (sceneProducts[i].SceneInstance)
                {   
                    Destroy(sceneProducts[i].SceneInstance.gameObject);
                }
            }
            sceneProducts.Clear();

            SendSelectedProductsList(false, false);
        }

        /// <summary>
        /// The field is not set to null, but Unity's bool test treats a destroyed object as false,
        /// so UpdateDocumentOptions creates a new environment once destruction completes.
        /// </summary>
        private void DestroyEnvironment()
        {
            if (environmentInstance)
            {
                Destroy(environmentInstance.gameObject);
            }
        }

        private void CreateEnvironment()
        {
            environmentInstance = Instantiate(SceneEnvironmentPrefab);
            Core.EnvironmentController.SetEnvironmentInstance(environmentInstance);
        }
        #endregion //ECOLOGY

        #region TRANSFORM_HANDLERS
        /// <summary>
        /// Hides the selection box and, unless removeSelection is false, ends the selection. When
        /// alsoSendNotification is set, the listener is told about the new state.
        /// </summary>
        private void HideAllSelectionBoxes(bool alsoSendNotification, bool removeSelection = true)
        {
            if (selectedGroup != null)
            {
                EndSelectedGroupTransformVisualSuppression();
                selectedGroup.HideSelectionBox();
            }

            if (removeSelection && selectedGroup != null)
            {
                selectedGroup.Die();
                selectedGroup = null;
            }

            if (alsoSendNotification)
            {
                SendSelectedProductsList(false, false);
            }
        }

        private void CreateSelectionBoxForGroupId(int groupId, bool withProductDragHandlers)
        {
            CreateSelectionBoxForProducts(sceneProducts.FindAll(x => x.groupId == groupId), withProductDragHandlers);
        }

        private void CreateSelectionBoxForProducts(List<Product> products, bool withProductDragHandlers)
        {
            CreateSelectionBoxForGroup(new ProductsGroup(products), withProductDragHandlers);
        }

        /// <summary>
        /// Any other previous selection is ended before this group takes its place. The same
        /// instance is kept and only gets a new box and raycast grid.
        /// </summary>
        private void CreateSelectionBoxForGroup(ProductsGroup group, bool withProductDragHandlers)
        {
            if (selectedGroup != null && selectedGroup != group)
            {
                EndSelectedGroupTransformVisualSuppression();
                selectedGroup.Die();
                selectedGroup = null;
            }
            selectedGroup = group;
            group.CreateSelectionBox();
            group.PrepareRaycastGrid();

            SendSelectedProductsList(withProductDragHandlers, false);
        }

        private void BeginSelectedGroupTransformVisualSuppression(ProductController.TransformVisualSuppressionMode mode)
        {
            if (selectedGroup != null)
            {
                selectedGroup.BeginTransformVisualSuppression(mode);
            }
        }

        private void EndSelectedGroupTransformVisualSuppression()
        {
            if (selectedGroup != null)
            {
                selectedGroup.EndTransformVisualSuppression();
            }
        }

        private void CreateRotationRing(ProductsGroup group)
        {
            group.CreateRotationRing(RotationRingPrefab);
        }

        private void DestroyAllRotationRings()
        {
            if (selectedGroup != null)
            {
                selectedGroup.DestroyRotationRing();
            }
        }

        private void CreateScaleHandlers(ProductsGroup group)
        {
            group.CreateScaleHandlers(ScaleHandlerPrefab);
        }

        /// <summary>
        /// The grabbed scale handler reference is cleared even when there is no selection.
        /// </summary>
        private void DestroyAllScaleHandlers()
        {
            if (selectedGroup != null)
            {
                selectedGroup.DestroyScaleHandler();
            }
            scaleHandlerCurrentlyGrabbed = null;
        }

        private void CreateMoveHandlers(ProductsGroup group)
        {
            group.CreateMoveHandlers(MoveHandlerPrefab);
        }

        private void DestroyAllMoveHandlers()
        {
            if (selectedGroup != null)
            {
                selectedGroup.DestroyMoveHandler();
            }
            moveHandlerCurrentlyGrabbed = null;
        }

        private void DestroyAllHandlers()
        {
            DestroyAllRotationRings();
            DestroyAllScaleHandlers();
            DestroyAllMoveHandlers();
        }

        #endregion //TRANSFORM_HANDLERS

        #region SAME_SHIT_NEEDED_BY_FEW_METHODS
        /// <summary>
        /// Clamps x and z into the borders, leaving y unchanged. The rect's y limits bound world z.
        /// </summary>
        private Vector3 ClosestPointInsideSceneBorders(Vector3 point)
        {
            point.x = Mathf.Clamp(point.x, sceneBordersRect.xMin, sceneBordersRect.xMax);
            point.z = Mathf.Clamp(point.z, sceneBordersRect.yMin, sceneBordersRect.yMax);
            return point;
        }

        /// <summary>
        /// Uniform random point in the borders at height zero.
        /// </summary>
        private Vector3 GetRandomPointInsideSceneBorders()
        {
            return new Vector3(UnityEngine.Random.Range(sceneBordersRect.xMin, sceneBordersRect.xMax), 0, UnityEngine.Random.Range(sceneBordersRect.yMin, sceneBordersRect.yMax));
        }

        /// <summary>
        /// Tests against every other scene product, including members of the same group. Only the
        /// product itself is skipped.
        /// </summary>
        private bool IntersectsWithOtherProducts(Product product)
        {
            for (int i = 0; i < sceneProducts.Count; i++)
            {
                var productCurrentlyOnScene = sceneProducts[i];
                if (productCurrentlyOnScene != product && product.SceneInstance.Intersects(productCurrentlyOnScene.SceneInstance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The product is added even without a scene instance. Such entries are removed by
        /// ClearDeadProducts on the next pointer event.
        /// </summary>
        private void AddProduct(Product product)
        {
            if (!product.SceneInstance)
            {
                Debug.LogError($"product add (ID: {product.ID}) operation happened (AddProduct) but no scene instance found for this product");
            }

            sceneProducts.Add(product);
        }

        /// <summary>
        /// Returns the smallest positive id not used by any scene product. Example: ids 1, 2 and 4
        /// in use gives 3.
        /// </summary>
        private int GetNextFreeGroupID()
        {
            int candidate = 1;
            while (sceneProducts.Exists(x => x.groupId == candidate))
            {
                ++candidate;
            }
            return candidate;
        }
        #endregion //SAME_SHIT_NEEDED_BY_FEW_METHODS

    }
}
