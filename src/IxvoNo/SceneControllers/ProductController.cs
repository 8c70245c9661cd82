/*
 * Represents one placed product in a Unity scene. It gathers the option components on the same
 * GameObject, combines their switches (snapping, clip-on, smart clamp, stacking), and applies the
 * moves, rotations and scales that editing tools request, either to the whole product or to a
 * selected movable part. It creates and destroys the rotation ring, scale handles and move
 * handles. A counted suppression scheme hides chosen renderers while the product is selected or
 * transformed, then restores each renderer's earlier enabled state. Moves and rotations capture
 * the clip-on target matrices before changing the transform and hand them to ClipOnController
 * afterwards.
 */
using IxvoNo.Common.Extensions;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Links;
using IxvoNo.SceneControllers.SmartClamps;
using ProductCreator.Runtime.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")] //Hides it from Add Component menu.
    public class ProductController : MonoBehaviour, IProduct_old, IProduct
    {
        /// <summary>
        /// Selects which hideRenderersOn* flag BeginTransformVisualSuppression consults.
        /// </summary>
        public enum TransformVisualSuppressionMode
        {
            Move,
            Rotate,
            Scale,
        }

        /// <summary>
        /// Reset assigns a fresh GUID string here when the component is added or reset in the
        /// editor.
        /// </summary>
        [Readonly]
        public string ID;
        /// <summary>
        /// Stays empty until SetSceneProductId stores the GUID's string form.
        /// </summary>
        public string SceneProductId { get; private set; } = string.Empty;

        public Texture2D UIThumbnailImage = null;
        // Nested counter: while it is above zero, stacking in both directions is suppressed.
        private int smartClampStackingSuppressionCount = 0;
        public bool IsSmartClampStackingSuppressed => smartClampStackingSuppressionCount > 0;
        /// <summary>
        /// A true call always increments; a false call decrements but never below zero, so
        /// unmatched false calls are ignored. Example: true, true, false leaves the count at 1, so
        /// stacking is still suppressed.
        /// </summary>
        internal void SetSmartClampStackingSuppressed(bool suppressed)
        {
            if (suppressed)
            {
                smartClampStackingSuppressionCount++;
            }
            else if (smartClampStackingSuppressionCount > 0)
            {
                smartClampStackingSuppressionCount--;
            }
        }
        public bool ThingsJumpOnMe = true;
        /// <summary>
        /// Active suppression wins over everything; otherwise the first ThingsJumpOnMe switcher
        /// option decides, and the serialized field is only the fallback when no such option
        /// exists.
        /// </summary>
        public bool AreThingsJumpOnMe
        {
            get
            {
                if (IsSmartClampStackingSuppressed) return false;
                var opt = AllOptions.Find(x => x is ProductControllerOptionThingsJumpOnMeSwitcher) as ProductControllerOptionThingsJumpOnMeSwitcher;
                return opt != null ? opt.ValueBool : ThingsJumpOnMe;
            }
        }
        public bool IJumpOnThings = true;
        /// <summary>
        /// Same precedence as AreThingsJumpOnMe: suppression first, then the first IJumpOnThings
        /// switcher option, then the serialized field.
        /// </summary>
        public bool DoIJumpOnThings
        {
            get
            {
                if (IsSmartClampStackingSuppressed) return false;
                var opt = AllOptions.Find(x => x is ProductControllerOptionIJumpOnThingsSwitcher) as ProductControllerOptionIJumpOnThingsSwitcher;
                return opt != null ? opt.ValueBool : IJumpOnThings;
            }
        }

        /// <summary>
        /// When assigned, productCollider uses this in preference to any collider on the product's
        /// own GameObject.
        /// </summary>
        public Collider AlternateCollider;
        private new Collider _collider;
        public Renderer[] renderersToHideDuringTransform = null;
        public int rotationSnapAngle = 1;

        [SerializeField] private GameObject[] enableOnSelection;

        private List<ProductControllerOptionBase> _allOptions;
        /// <summary>
        /// Resolved lazily in this order: AlternateCollider, then a Collider on this GameObject,
        /// then a newly added BoxCollider. Unity's overloaded null check makes a destroyed cached
        /// collider count as missing, so it is re-resolved on the next read.
        /// </summary>
        private Collider productCollider
        {
            get
            {
                if(!_collider && gameObject)
                {
                    _collider = AlternateCollider;
                    if (!_collider)
                    {
                        _collider = gameObject.GetComponent<Collider>();
                        if (!_collider)
                        {
                            _collider = gameObject.AddComponent<BoxCollider>();
                        }
                    }
                }

                return _collider;
            }
        }
        /// <summary>
        /// Built once, on first read, from the option components on this GameObject. Disabled
        /// option components are destroyed rather than skipped, so they are removed permanently.
        /// The list is only rebuilt after InvalidateOptionsCache clears it.
        /// </summary>
        public List<ProductControllerOptionBase> AllOptions
        {
            get
            {
                if(_allOptions == null)
                {
                    _allOptions = new List<ProductControllerOptionBase>();
                    var _options = GetComponents<ProductControllerOptionBase>();
                    for (int i = 0; i < _options.Length; i++)
                    {
                        if (_options[i].enabled)
                            _allOptions.Add(_options[i]);
                        else
                            Destroy(_options[i]);
                    }
                }
                return _allOptions;
            }
        }
        // When an option is added at run time, the cached option list
        // must be rebuilt on the next AllOptions read.
        internal void InvalidateOptionsCache()
        {
            _allOptions = null;
            cache.Clear();
        }
        private readonly List<IBaseOption> cache = new List<IBaseOption>();
        /// <summary>
        /// Re-queried on every read. GetComponents clears and refills the shared cache list, so a
        /// list a caller obtained earlier is overwritten by the next read. Unlike AllOptions, this
        /// includes every IBaseOption component, with no enabled filter.
        /// </summary>
        private List<IBaseOption> options
        {
            get
            {
                GetComponents(cache);
                return cache;
            }
        }
        /// <summary>
        /// Queued by CallMeWhenInitialized and drained by Update once no option has an unset value.
        /// </summary>
        private List<Action> callMeWhenInitialized = new List<Action>();
        private List<ScaleHandler> scaleHandlers = new List<ScaleHandler>();
        private List<MoveHandler> moveHandlers = new List<MoveHandler>();


        /// <summary>
        /// Set by NotifyAboutDragStart and cleared by HideSelectionBox. While it is set, offsets,
        /// rotations, centre queries and move handles act on this part instead of the whole
        /// product.
        /// </summary>
        private ProductControllerOptionMover3D currentlyMovingPart;
        private Bounds productBoundsLocalSpace;
        private float radius;
        private RotationRing rotationRing;
        /// <summary>
        /// Counts every nested begin, from selection and from transforms alike. Renderers are
        /// hidden when it rises to 1 and restored when it falls back to 0.
        /// </summary>
        private int activeTransformVisualSuppressionCount = 0;
        /// <summary>
        /// Counts only transform begins that passed the mode check, so
        /// EndTransformVisualSuppression ignores ends that have no matching accepted begin.
        /// </summary>
        private int startedTransformVisualSuppressionCount = 0;
        /// <summary>
        /// Holds each renderer's enabled state from the moment the outermost suppression began, so
        /// a renderer that was already disabled stays disabled after restoring.
        /// </summary>
        private readonly Dictionary<Renderer, bool> rendererStatesBeforeTransformSuppression = new Dictionary<Renderer, bool>();
        private Transform[] legacyClampSnappingRoots;
        private bool legacyClampSnappingRootsCached;


        public string GetID() => ID;

        /// <summary>
        /// Takes the first mover part whose hitCollider matches. A null collider or no match leaves
        /// the previous part in place.
        /// </summary>
        internal void NotifyAboutDragStart(Collider hitCollider)
        {
            if (hitCollider != null)
            {
                var parts = GetComponents<ProductControllerOptionMover3D>();
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].hitCollider == hitCollider)
                    {
                        currentlyMovingPart = parts[i];
                        break;
                    }
                }
            }
        }

        public LinkToProductOption[] GetAllOptionIds() => options.ConvertAll(x => new LinkToProductOption(x.GetOptionId())).ToArray();

        /// <summary>
        /// Linear search by option id over the uncached options list. Returns the first match, or
        /// null when none matches.
        /// </summary>
        public IBaseOption GetOption(LinkToProductOption link)
        {
            var allOptions = options;
            for (int i = 0; i < allOptions.Count; i++)
            {
                if (allOptions[i].GetOptionId() == link.OptionId)
                    return allOptions[i];
            }

            return null;
        }

        public Bounds ColliderBounds => productCollider.bounds;
        public Bounds LocalBounds => productBoundsLocalSpace;

        /// <summary>
        /// True as soon as any snapping switcher or snapping bar option reports true. With no such
        /// options it is false.
        /// </summary>
        public bool SnappingEnabled
        {
            get
            {
                for (int i = 0; i < AllOptions.Count; i++)
                {
                    if (AllOptions[i] is ProductControllerOptionSnappingSwitcher snappingSwitcher
                        && snappingSwitcher.ValueBool)
                        return true;

                    if (AllOptions[i] is ProductControllerOptionSnappingBar snappingBar
                        && snappingBar.ValueBool)
                        return true;
                }
                return false;
            }
        }

        public bool ClipOnEnabled
        {
            get
            {
                for (int i = 0; i < AllOptions.Count; i++)
                {
                    if (AllOptions[i] is ProductControllerOptionClipOn clipOnSwitcher
                        && clipOnSwitcher.ValueBool)
                        return true;
                }

                return false;
            }
        }

        public bool SmartClampEnabled
        {
            get
            {
                for (int i = 0; i < AllOptions.Count; i++)
                    if (AllOptions[i] is ProductControllerOptionSmartClamp smartClampSwitcher
                        && smartClampSwitcher.ValueBool)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Unlike SmartClampEnabled, this ignores the option's value and only checks that a smart
        /// clamp option exists.
        /// </summary>
        internal bool HasSmartClampOption
        {
            get
            {
                for (int i = 0; i < AllOptions.Count; i++)
                    if (AllOptions[i] is ProductControllerOptionSmartClamp)
                        return true;

                return false;
            }
        }

        internal void SetSceneProductId(Guid sceneProductId)
        {
            SceneProductId = sceneProductId.ToString();
        }

        // Stuck followers passed in as excluded are not moved along with this product's targets.
        internal void ApplyOffset(Vector3 offset, HashSet<ProductController> excludedStuckFollowers = null)
        {
            var ownTargets = GetComponentsInChildren<ProductControllerClipOnTarget>(true);
            Matrix4x4[] captured = ClipOnController.CaptureTargetMatrices(ownTargets);

            if (currentlyMovingPart != null)
                currentlyMovingPart.ValueVector3 += offset;
            else
                transform.position += offset;

            ClipOnController.ApplyTargetTransformToStuckFollowers(ownTargets, captured, excludedStuckFollowers);
        }

        /// <summary>
        /// Reports the selected part's moving transform when there is one, otherwise the product
        /// pivot, matching what ApplyOffset moves.
        /// </summary>
        internal Vector3 GetCenter() => currentlyMovingPart != null
            ? currentlyMovingPart.movingTransform.position
            : transform.position;
        internal void ClearAllArtboards() => GetComponent<IArtboard>()?.Clear();

        internal void AddArtboardElements(List<ArtboardElement> artboardElements) => GetComponent<IArtboard>()?.AddArtboardElements(artboardElements);

        /// <summary>
        /// Legacy roots are hidden before the bounds are measured. The local bounds and radius
        /// computed here feed Intersects until ApplyNewScale refreshes the radius. Objects in
        /// enableOnSelection start inactive until CreateSelectionBox turns them on.
        /// </summary>
        void Start()
        {
            SuppressLegacyClampSnappingRoots();

            productBoundsLocalSpace = UnrotatedColliderBounds();
            radius = BoundingRadius(productBoundsLocalSpace);

            if (enableOnSelection != null)
                foreach (GameObject go in enableOnSelection)
                    go.SetActive(false);
        }

        /// <summary>
        /// Runs every frame, so matching roots that other code reactivates are deactivated and
        /// hidden again.
        /// </summary>
        void LateUpdate() => SuppressLegacyClampSnappingRoots();

        private void SuppressLegacyClampSnappingRoots()
        {
            // The hierarchy is scanned only on the first call, so roots added afterwards are never
            // picked up.
            CacheLegacyClampSnappingRoots();
            if (legacyClampSnappingRoots == null || legacyClampSnappingRoots.Length == 0)
                return;

            foreach (Transform root in legacyClampSnappingRoots)
            {
                if (root == null)
                    continue;

                GameObject rootObject = root.gameObject;
                // Hides the object in the Hierarchy window and leaves its other hide flags intact.
                rootObject.hideFlags |= HideFlags.HideInHierarchy;
                if (rootObject.activeSelf)
                    rootObject.SetActive(false);
            }
        }

        private void CacheLegacyClampSnappingRoots()
        {
            if (legacyClampSnappingRootsCached)
                return;

            legacyClampSnappingRootsCached = true;
            var roots = new List<Transform>();
            // The true argument includes inactive children, so roots that are already disabled are
            // still found.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (IsLegacyClampSnappingRootName(child.name))
                    roots.Add(child);
            }
            legacyClampSnappingRoots = roots.ToArray();
        }

        /// <summary>
        /// Case-sensitive ordinal prefix test against the three fixed name prefixes.
        /// </summary>
        private static bool IsLegacyClampSnappingRootName(string objectName)
        {
            return objectName.StartsWith("SNAPPING CL10", StringComparison.Ordinal)
                || objectName.StartsWith("SNAPPING CL15", StringComparison.Ordinal)
                || objectName.StartsWith("SNAPPING CL45", StringComparison.Ordinal);
        }

        void Reset() => ID = Guid.NewGuid().ToString();

        /// <summary>
        /// Only stores settings. If suppression is already active, the renderers hidden under the
        /// old array are still restored, because restoration reads the saved state dictionary, not
        /// this array.
        /// </summary>
        public void ConfigureTransformVisualSuppression(Renderer[] renderers,
                                                        bool hideOnSelection,
                                                        bool hideOnMove,
                                                        bool hideOnRotate,
                                                        bool hideOnScale)
        {
            renderersToHideDuringTransform = renderers;
            hideRenderersOnSelection = hideOnSelection;
            hideRenderersOnMove = hideOnMove;
            hideRenderersOnRotate = hideOnRotate;
            hideRenderersOnScale = hideOnScale;
        }

        void Update()
        {
            // Callbacks wait until no option has an unset value. With no options at all, they fire
            // on the next Update.
            if (callMeWhenInitialized.Count > 0)
            {
                bool allOptionsHaveValues = true;
                for (int i = 0; i < AllOptions.Count; i++)
                {
                    if (AllOptions[i].HasUnsetValue)
                    {
                        allOptionsHaveValues = false;
                        break;
                    }
                }

                if (allOptionsHaveValues)
                {
                    // Count is re-read on each pass, so callbacks queued during this loop also run
                    // before the list is cleared.
                    for (int i = 0; i < callMeWhenInitialized.Count; i++)
                        callMeWhenInitialized[i].Invoke();
                    callMeWhenInitialized.Clear();
                }
            }
        }
        public void CallMeWhenInitialized(Action onInitialized) => callMeWhenInitialized.Add(onInitialized);


        public bool hideRenderersOnSelection = true;

        /// <summary>
        /// With a part selected, only that part's visual root is marked selected. Otherwise the
        /// whole hierarchy is marked, and then each mover part's visual root is unmarked, so the
        /// parts do not look selected along with the product.
        /// </summary>
        public void CreateSelectionBox()
        {
            BeginSelectionVisualSuppression();

            if (currentlyMovingPart != null)
            {
                SelectionHelper.SetSelectedRecursively(currentlyMovingPart.selectionVisualRoot, true);
            }
            else
            {
                SelectionHelper.SetSelectedRecursively(transform, true);

                var partSelectors = GetComponents<ProductControllerOptionMover3D>();
                for (int i = 0; i < partSelectors.Length; i++)
                {
                    SelectionHelper.SetSelectedRecursively(partSelectors[i].selectionVisualRoot, false);
                }
            }
            
            if (enableOnSelection != null)
                foreach (GameObject go in enableOnSelection)
                    go.SetActive(true);
        }
        /// <summary>
        /// Also forgets the selected part, so later moves and rotations act on the whole product
        /// until another drag starts on a part.
        /// </summary>
        public void HideSelectionBox()
        {
            EndSelectionVisualSuppression();
            currentlyMovingPart = null;

            SelectionHelper.SetSelectedRecursively(transform, false);

            if (enableOnSelection != null)
                foreach (GameObject go in enableOnSelection)
                    go.SetActive(false);
        }

        /// <summary>
        /// Returns early when the mode's flag is off or no renderers are configured. In that case
        /// the started counter is not raised, and the matching End call becomes a no-op.
        /// </summary>
        public void BeginTransformVisualSuppression(TransformVisualSuppressionMode mode)
        {
            if (!ShouldHideRenderersDuringTransform(mode))
                return;

            startedTransformVisualSuppressionCount++;
            BeginVisualSuppression();
        }

        public void EndTransformVisualSuppression()
        {
            if (startedTransformVisualSuppressionCount <= 0)
                return;

            startedTransformVisualSuppressionCount--;
            EndVisualSuppression();
        }

        /// <summary>
        /// Needs both hideRenderersOnSelection and a non-empty renderer array. Otherwise nothing is
        /// hidden.
        /// </summary>
        private void BeginSelectionVisualSuppression()
        {
            if (!hideRenderersOnSelection || renderersToHideDuringTransform == null || renderersToHideDuringTransform.Length == 0)
                return;

            BeginVisualSuppression();
        }

        private void EndSelectionVisualSuppression()
        {
            EndVisualSuppression();
        }

        /// <summary>
        /// Only the outermost begin takes a snapshot and hides renderers. Null entries and
        /// duplicate renderers in the array are skipped, so each renderer's state is saved once.
        /// </summary>
        private void BeginVisualSuppression()
        {
            activeTransformVisualSuppressionCount++;
            if (activeTransformVisualSuppressionCount > 1)
                return;

            rendererStatesBeforeTransformSuppression.Clear();

            for (int i = 0; i < renderersToHideDuringTransform.Length; i++)
            {
                Renderer renderer = renderersToHideDuringTransform[i];
                if (renderer == null || rendererStatesBeforeTransformSuppression.ContainsKey(renderer))
                    continue;

                rendererStatesBeforeTransformSuppression.Add(renderer, renderer.enabled);
                renderer.enabled = false;
            }
        }

        /// <summary>
        /// Calls made at a zero count are ignored. Renderers are restored only when the last
        /// nesting level ends, and destroyed renderers are skipped.
        /// </summary>
        private void EndVisualSuppression()
        {
            if (activeTransformVisualSuppressionCount <= 0)
                return;

            activeTransformVisualSuppressionCount--;
            if (activeTransformVisualSuppressionCount > 0)
                return;

            foreach (var item in rendererStatesBeforeTransformSuppression)
            {
                if (item.Key != null)
                    item.Key.enabled = item.Value;
            }
            rendererStatesBeforeTransformSuppression.Clear();
        }


        /// <summary>
        /// Does nothing if a ring already exists. The ring is sized from the collider's world
        /// height and starts at the product's current Y rotation.
        /// </summary>
        public void CreateRotationRing(RotationRing ringPrefab, Vector3 center)
        {
            if (rotationRing != null)
                return;

            rotationRing = RotationRing.Initialize(
                    ringPrefab,
                    this,
                    center,
                    productCollider.bounds.size.y
                );
            rotationRing.SetRotation(transform.rotation.ToYRotation());
        }
        public void DestroyRotationRing()
        {
            if (rotationRing != null)
            {
                rotationRing.Destroy();
                rotationRing = null;
            }
        }

        /// <summary>
        /// The allowed axes are the union of the global sizer's and the partial sizer's axes.
        /// scalableTransform is captured by reference by the local function and is read after the
        /// partial sizer has overridden it. Example: a global X|Y sizer plus a partial Z sizer with
        /// a TransformToScale gives six handles, all scaling that partial transform.
        /// </summary>
        public void CreateScaleHandlers(ScaleHandler handlerPrefab)
        {
            DestroyScaleHandlers();
            AxisUsed axesToScale = AxisUsed.None;
            Transform scalableTransform = null;

            var globalScalableOption = AllOptions.Find(x => x is ProductControllerOptionSizer) as ProductControllerOptionSizer;
            if (globalScalableOption != null)
            {
                axesToScale |= globalScalableOption.AxisAllowedToScale;
                scalableTransform = transform;
            }

            var partScalableOption = AllOptions.Find(x => x is ProductControllerOptionPartialSizer) as ProductControllerOptionPartialSizer;

            void CreateScaleHandlersForAxis(Vector3 handlerPosition)
            {
                // Each axis gets a pair of handles at +direction and -direction, linked to each
                // other as opposites.
                ScaleHandler handler1 = ScaleHandler.Initialize(handlerPrefab, this, scalableTransform, handlerPosition);
                ScaleHandler handler2 = ScaleHandler.Initialize(handlerPrefab, this, scalableTransform, -handlerPosition);
                handler1.SetOppositeHandler(handler2);
                handler2.SetOppositeHandler(handler1);

                scaleHandlers.Add(handler1);
                scaleHandlers.Add(handler2);
            }

            if (partScalableOption != null)
            {
                axesToScale |= partScalableOption.AxisAllowedToScale;
                scalableTransform = partScalableOption.TransformToScale
                                    ? partScalableOption.TransformToScale
                                    : transform;
            }

            if ((axesToScale & AxisUsed.X) != 0)
                CreateScaleHandlersForAxis(Vector3.right);
            if ((axesToScale & AxisUsed.Y) != 0)
                CreateScaleHandlersForAxis(Vector3.up);
            if ((axesToScale & AxisUsed.Z) != 0)
                CreateScaleHandlersForAxis(Vector3.forward);
        }
        public void DestroyScaleHandlers()
        {
            for (int i = 0; i < scaleHandlers.Count; i++)
                scaleHandlers[i].Destroy();
            scaleHandlers.Clear();
        }

        /// <summary>
        /// Handles are created only when a mover part is selected. The whole product gets none. The
        /// local variable shadows the field, and the part's own axes decide which pairs are made.
        /// </summary>
        public void CreateMoveHandlers(MoveHandler handlerPrefab)
        {
            void CreateMoveHandlersForAxis(Transform movableTransform, Bounds movableObjectBounds, Vector3 handlerPosition)
            {
                MoveHandler handler1 = MoveHandler.Initialize(handlerPrefab, this, movableTransform, movableObjectBounds, handlerPosition);
                MoveHandler handler2 = MoveHandler.Initialize(handlerPrefab, this, movableTransform, movableObjectBounds, -handlerPosition);
                moveHandlers.Add(handler1);
                moveHandlers.Add(handler2);
            }

            DestroyMoveHandlers();
            var currentlyMovingPart = this.currentlyMovingPart;
            if (currentlyMovingPart != null)
            {
                var axesToMove = currentlyMovingPart.axes;
                // Falls back to the product transform when the part has no moving transform
                // assigned.
                var movableTransform = currentlyMovingPart.movingTransform ? currentlyMovingPart.movingTransform : transform;
                var movableObjectBounds = currentlyMovingPart.movableObjectBounds;
                if ((axesToMove & AxisUsed.X) > 0)
                    CreateMoveHandlersForAxis(movableTransform, movableObjectBounds, Vector3.right);
                if ((axesToMove & AxisUsed.Y) > 0)
                    CreateMoveHandlersForAxis(movableTransform, movableObjectBounds, Vector3.up);
                if ((axesToMove & AxisUsed.Z) > 0)
                    CreateMoveHandlersForAxis(movableTransform, movableObjectBounds, Vector3.forward);
            }
        }
        /// <summary>
        /// Destroys every handle and empties the list, so CreateMoveHandlers never leaves
        /// duplicates.
        /// </summary>
        public void DestroyMoveHandlers()
        {
            for (int i = 0; i < moveHandlers.Count; i++)
                moveHandlers[i].Destroy();
            moveHandlers.Clear();
        }
        private bool ShouldHideRenderersDuringTransform(TransformVisualSuppressionMode mode)
        {
            if (renderersToHideDuringTransform == null || renderersToHideDuringTransform.Length == 0)
                return false;

            switch (mode)
            {
                case TransformVisualSuppressionMode.Move:
                    return hideRenderersOnMove;
                case TransformVisualSuppressionMode.Rotate:
                    return hideRenderersOnRotate;
                case TransformVisualSuppressionMode.Scale:
                    return hideRenderersOnScale;
                default:
                    return false;
            }
        }
        public bool hideRenderersOnMove = true;
        public bool hideRenderersOnRotate = true;
        public bool hideRenderersOnScale = true;

        /// <summary>
        /// A cheap sphere test rejects distant pairs first. Each radius reaches from the pivot to
        /// the farthest bounds corner, so a sphere centred on transform.position contains the
        /// bounds. Only then are the world AABBs compared.
        /// </summary>
        public bool Intersects(ProductController otherProductController)
        {
            if (!this)
            {
                Debug.LogError("product " + ID + " is destroyed - can't check intersection");
                return false;
            }

            if(!productCollider)
            {
                Debug.LogError("product " + ID + " has no collider - can't check intersection");
                return false;
            }

            if(!otherProductController)
            {
                Debug.LogError("can't check intersection with null instead of product");
                return false;
            }

            if (!otherProductController.productCollider)
            {
                Debug.LogError("product " + otherProductController.ID + " has no collider - can't check intersection");
                return false;
            }

            float sumOfRadiuses = radius + otherProductController.radius + 0.001f; //0.001f BECAUSE OF ROUNDING ERRORS
            if ((transform.position - otherProductController.transform.position).sqrMagnitude > sumOfRadiuses * sumOfRadiuses)
                return false;

            // Each box is enlarged by 0.1% of its size on every side. Example: a box 2 units wide
            // grows by 0.002 at each face along that axis.
            Bounds boundsToCheck = productCollider.bounds;
            Bounds boundsToBeChecked = otherProductController.productCollider.bounds;

            var size = boundsToCheck.size * 0.001f; //just because of that bounds intersection values were between 0.0001 and 0.00000000001 - may be, i'm wrong
            boundsToCheck.max += size;
            boundsToCheck.min -= size;
            size = boundsToBeChecked.size * 0.001f;
            boundsToBeChecked.max += size;
            boundsToBeChecked.min -= size;

            return boundsToCheck.Intersects(boundsToBeChecked);
        }

        /// <summary>
        /// Only enabled options (AllOptions) are included. When two options share an ID, the first
        /// one's value is kept and the later one is only logged.
        /// </summary>
        public KeyValuePairs GetProductOptionValues()
        {
            var result = KeyValuePairs.Empty;
            foreach (var opt in AllOptions)
            {
                if (result.TryGet(opt.ID, out string _))
                {
                    Debug.LogError(string.Format("product id {0} has two options with same id {1}", ID, opt.ID));
                }
                else
                {
                    result.Set(opt.ID, opt.Value);
                }
            }
            return result;
        }
        
        /// <summary>
        /// rotationAroundY is an absolute target angle, and the applied rotation is the difference
        /// from the current Y angle. Snapping applies only to whole-product rotation. Example:
        /// current 30, target 47, snap 15: delta 17 rounds to 1×15, so the product ends at 45.
        /// </summary>
        public void ApplyRotation(float rotationAroundY, Vector3 rotationCenter, bool rotationSnapping, HashSet<ProductController> excludedStuckFollowers = null)
        {
            var ownTargets = GetComponentsInChildren<ProductControllerClipOnTarget>(true);
            Matrix4x4[] captured = ClipOnController.CaptureTargetMatrices(ownTargets);

            if (rotationRing)
                rotationRing.SetRotation(rotationAroundY);
            if (currentlyMovingPart != null)
            {
                var rot = rotationAroundY - currentlyMovingPart.movingTransform.rotation.ToYRotation();
                currentlyMovingPart.movingTransform.RotateAround(rotationCenter, Vector3.up, rot);
            }
            else
            {
                float productRot = transform.rotation.ToYRotation();
                var rot = rotationAroundY - productRot;
                if (rotationSnapping)
                    rot = Mathf.Round(rot / rotationSnapAngle) * rotationSnapAngle;
                transform.RotateAround(rotationCenter, Vector3.up, rot);
            }

            // Clip-on options record the new manual rotation before followers are moved with the
            // captured target matrices.
            NotifyClipOnManualRotationChanged();
            ClipOnController.ApplyTargetTransformToStuckFollowers(ownTargets, captured, excludedStuckFollowers);
        }

        /// <summary>
        /// The |= does not short-circuit, so every clip-on option is applied. The result is true if
        /// any of them changed.
        /// </summary>
        internal bool ApplyClipOn(bool allowNewTarget)
        {
            var changed = false;
            for (int i = 0; i < AllOptions.Count; i++)
                if (AllOptions[i] is ProductControllerOptionClipOn clipOn)
                    changed |= clipOn.ApplyToClosestTarget(allowNewTarget);

            return changed;
        }

        /// <summary>
        /// As with ApplyClipOn, every smart clamp option runs, and the result is true if any of
        /// them changed.
        /// </summary>
        internal bool ApplySmartClamp(bool allowNewTarget)
        {
            var changed = false;
            for (int i = 0; i < AllOptions.Count; i++)
                if (AllOptions[i] is ProductControllerOptionSmartClamp smartClamp)
                    changed |= smartClamp.ApplyToClosestSurface(allowNewTarget);

            return changed;
        }

        /// <summary>
        /// When there is no SmartClampController, this returns false with the offset unchanged.
        /// Otherwise the controller decides both the result and the constrained offset.
        /// </summary>
        internal bool TryConstrainSmartClampMoveOffset(Vector3 requestedOffset, out Vector3 constrainedOffset)
        {
            constrainedOffset = requestedOffset;
            var smartClampController = GetComponent<SmartClampController>();
            return smartClampController != null && smartClampController.TryConstrainWorldMoveOffset(requestedOffset, out constrainedOffset);
        }

        private void NotifyClipOnManualRotationChanged()
        {
            for (int i = 0; i < AllOptions.Count; i++)
                if (AllOptions[i] is ProductControllerOptionClipOn clipOn)
                    clipOn.RecordManualRotationFromCurrentFace();
        }

        /// <summary>
        /// For a global scale with a joint point, the point keeps its world position. Its local
        /// coordinates are recorded, the scale is applied, and the product is shifted back by how
        /// far the point moved. Example: a point at local x=1 while x scale goes from 1 to 2 moves
        /// +1, so the product shifts by −1 in x.
        /// </summary>
        public void ApplyNewScale(Transform transformToScale, bool isProductGlobalScale, Vector3 newScale, Vector3? jointPoint = null)
        {
            var toScale = transformToScale ? transformToScale : transform;

            if (isProductGlobalScale && jointPoint.HasValue)
            {
                var point = jointPoint.Value;
                var toScaleLocalSpacePoint = toScale.InverseTransformPoint(point);
                toScale.localScale = newScale;
                var movementOfScaleJoint = toScale.TransformPoint(toScaleLocalSpacePoint);
                var movement = point - movementOfScaleJoint;
                transform.position += movement;
            }
            else
                toScale.localScale = newScale;

            // The radius is refreshed for every scale, but only global scales notify options and
            // handles.
            radius = BoundingRadius(UnrotatedColliderBounds());

            if (isProductGlobalScale)
            {
                for (int i = 0; i < AllOptions.Count; i++)
                    AllOptions[i].ProductScaleChanged(newScale);
                for (int i = 0; i < scaleHandlers.Count; i++)
                    scaleHandlers[i].ProductScaleChanged(newScale);
                for (int i = 0; i < moveHandlers.Count; i++)
                    moveHandlers[i].ProductScaleChanged(newScale);
            }
        }

        /// <summary>The collider's bounds with the product unrotated, centred in its local space.</summary>
        private Bounds UnrotatedColliderBounds()
        {
            // The rotation is reset temporarily so that rotation does not inflate the world-space
            // AABB. The size stays in world units and includes scale. Only the centre is converted
            // to local space.
            var angle = transform.rotation;
            transform.rotation = Quaternion.identity;
            var bounds = productCollider.bounds;
            bounds.center = transform.InverseTransformPoint(bounds.center);
            transform.rotation = angle;
            return bounds;
        }

        /// <summary>
        /// Adds half the size to the absolute centre offset per axis, giving the farthest corner's
        /// distance from the pivot. Example: size (2,2,2) and centre (1,0,0) give (2,1,1), with a
        /// magnitude of about 2.449.
        /// </summary>
        private static float BoundingRadius(Bounds bounds) =>
            (bounds.size * 0.5f + new Vector3(Mathf.Abs(bounds.center.x), Mathf.Abs(bounds.center.y), Mathf.Abs(bounds.center.z))).magnitude;

        /// <summary>
        /// The rotation ring is a separate object, so it is destroyed along with the product.
        /// </summary>
        void OnDestroy()
        {
            DestroyRotationRing();
        }
    }
}
