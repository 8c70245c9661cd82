/*
 * Runs an interactive mode in which the user clicks a backwall or roof surface for the clamp on
 * this object to attach to. BeginWallTargeting or BeginRoofTargeting arms one picker at a time and
 * builds a screen-space overlay panel with a Close button. Each Update then searches the
 * registered clamp surfaces for the best match under the pointer and draws a tether, a snap dot
 * and an edge highlight in the valid or invalid color. A click is handled either in Update or in
 * the static TryConsumeScenePointerEvent, which lets callers that route scene pointer events
 * swallow them while targeting. A per-frame stamp stops the two paths from attaching twice in one
 * frame. A successful attach, Close, right click or Escape all end in Cancel, which destroys the
 * overlay.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IxvoNo.Data.Enums;
using Image = UnityEngine.UI.Image;

namespace IxvoNo.SceneControllers.SmartClamps
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SmartClampController))]
    public class SmartClampTargetingPicker : MonoBehaviour
    {
        /// <summary>
        /// Name given to the overlay GameObject, and the only way EnsureOverlay and
        /// DestroyAllTargetingOverlays find earlier overlays in the scene, so it must stay unique
        /// to this picker.
        /// </summary>
        private const string OverlayRootName = "Smart Clamp Targeting Overlay";

        /// <summary>
        /// None means idle: Update returns at once, and TryConsumeScenePointerEvent lets events
        /// through unless a pointer is still marked consumed. Wall and Roof choose which surface
        /// role, compatibility check, socket and attach call are used.
        /// </summary>
        public enum PickMode
        {
            None,
            Wall,
            Roof
        }

        public SmartClampController controller;
        public ProductControllerOptionSmartClamp smartClampOption;
        public LineRenderer lineRenderer;
        public Color validColor = new Color(0.2f, 0.9f, 0.3f);
        public Color invalidColor = new Color(0.9f, 0.3f, 0.2f);
        public float maxRayDistance = 50f;
        public float fallbackCursorDistance = 5f;
        /// <summary>
        /// World-space distance, in units, between the pick ray and a surface edge for the
        /// last-resort wall search. It is squared before comparison, so 0.6 allows a squared
        /// distance below 0.36.
        /// </summary>
        public float pickAimRadius = 0.6f;
        /// <summary>
        /// Pixel radius for the screen-space edge search. It is compared against squared pixel
        /// distances after squaring, so 360 admits a point up to 360 px from the projected edge
        /// (squared 129600).
        /// </summary>
        public float screenPickRadius = 360f;
        /// <summary>
        /// Roof counterpart of pickAimRadius, much tighter, so the last-resort roof search only
        /// matches edges passing within 0.12 units of the ray.
        /// </summary>
        public float roofPickAimRadius = 0.12f;
        public float previewLineThickness = 4f;
        public float previewEdgeThickness = 8f;
        public float previewDotSize = 14f;
        /// <summary>
        /// World length of the highlighted piece of edge centered on the snap point.
        /// TryGetPreviewEdgeSegment clamps it to at least 0.01 and shortens it at the edge ends.
        /// </summary>
        public float previewEdgeHighlightLength = 0.35f;
        private PickMode mode = PickMode.None;
        /// <summary>
        /// Frame in which targeting began. The click that started targeting can land in that same
        /// frame, and both click paths ignore presses in this frame so that click does not also
        /// attach.
        /// </summary>
        private int activationFrame = -1;
        /// <summary>
        /// Last candidate found, or null when nothing compatible is under the pointer.
        /// SetOverlayMessage and ShowOverlay refresh the panel from it.
        /// </summary>
        private SmartClampSurfaceMetadata hovered;
        /// <summary>
        /// Localized reason why the latest search failed. FindBestCandidate resets it on every
        /// search, and GetCurrentInvalidMessage prefers it over the generic text.
        /// </summary>
        private string lastInvalidReason = string.Empty;
        /// <summary>
        /// Static and shared by every picker. It holds pointer ids whose press began while
        /// targeting was active, so the rest of that press, up to Up or EndDrag, is swallowed even
        /// after Cancel. Only BeginInternal and DestroyAllTargetingOverlays clear it.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> consumedPointerIds = new System.Collections.Generic.HashSet<int>();
        /// <summary>
        /// Last frame in which every scene pointer event is swallowed regardless of pointer id. It
        /// is set to the current frame when a click is handled by Update, by Close or by a right
        /// click, so the other events of that frame do not reach the scene.
        /// </summary>
        private static int consumeSceneEventsUntilFrame = -1;
        private Camera cachedCamera;
        private string overlayMessage = string.Empty;
        /// <summary>
        /// Frame of the latest attach attempt. Update skips its own left-click handling when
        /// TryConsumeScenePointerEvent already attempted an attach this frame.
        /// </summary>
        private int lastAttachAttemptFrame = -1;
        /// <summary>
        /// Frame in which latestPointerScreenPosition was recorded. The position is only trusted
        /// during that same frame, after which Input.mousePosition is used.
        /// </summary>
        private int latestPointerScreenFrame = -1;
        private GameObject overlayRoot;
        private Image overlayStateImage;
        private TMP_Text overlayModeText;
        private TMP_Text overlayTargetText;
        private TMP_Text overlayMessageText;
        private RectTransform overlayCanvasRect;
        private RectTransform overlayLineRect;
        private Image overlayLineImage;
        private RectTransform overlayEdgeRect;
        private Image overlayEdgeImage;
        private RectTransform overlaySnapDotRect;
        private Image overlaySnapDotImage;
        private RectTransform overlayCloseRect;
        /// <summary>
        /// Surface the latest search resolved, compatible or not. It lets the preview and panel
        /// show a red tether and a "Not compatible" text for an incompatible surface, while hovered
        /// stays null.
        /// </summary>
        private SmartClampSurfaceMetadata lastResolvedSurface;
        private bool overlayMessageIsError;
        private UnityEngine.Vector2 latestPointerScreenPosition;
        /// <summary>
        /// The single picker currently targeting. Static handlers route through it, and
        /// BeginInternal cancels any other picker before taking the slot.
        /// </summary>
        private static SmartClampTargetingPicker activePicker;
        /// <summary>
        /// One material created lazily and shared by every picker's LineRenderer, flagged DontSave
        /// so it is not written into the scene.
        /// </summary>
        private static Material sharedLineMaterial;

        public PickMode Mode => mode;

        /// <summary>
        /// Fills controller and smartClampOption from this object when they are not assigned, and
        /// configures the optional LineRenderer but leaves it hidden, because the preview is drawn
        /// on the overlay canvas.
        /// </summary>
        private void Awake()
        {
            if (controller == null)
            {
                controller = GetComponent<SmartClampController>();
            }

            if (smartClampOption == null)
            {
                smartClampOption = GetComponent<ProductControllerOptionSmartClamp>();
            }

            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
                ConfigureLineRenderer();
            }
        }

        public void BeginWallTargeting()
        {
            BeginInternal(PickMode.Wall);
        }

        public void BeginRoofTargeting()
        {
            BeginInternal(PickMode.Roof);
        }

        /// <summary>
        /// Ends targeting and releases the static slot only if this picker holds it. The overlay is
        /// destroyed rather than kept, so the next session builds a new one. consumedPointerIds is
        /// left as it is, so the release of the press that caused the cancel is still swallowed.
        /// </summary>
        public void Cancel()
        {
            mode = PickMode.None;
            hovered = null;
            if (activePicker == this)
            {
                activePicker = null;
            }

            overlayMessage = string.Empty;
            HideOverlay();
            DestroyOverlay();
            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Only one picker may target at a time, so another active picker is cancelled first.
        /// Consumed ids from earlier presses are cleared. Components are resolved again here
        /// because Awake may have run before they were added. activationFrame is stamped so the
        /// starting click is ignored, and the overlay is built and shown with the invalid color
        /// until a candidate is found.
        /// </summary>
        private void BeginInternal(PickMode newMode)
        {
            if (activePicker != null && activePicker != this)
            {
                activePicker.Cancel();
            }

            consumedPointerIds.Clear();

            if (controller == null)
            {
                controller = GetComponent<SmartClampController>();
            }

            if (smartClampOption == null)
            {
                smartClampOption = GetComponent<ProductControllerOptionSmartClamp>();
            }

            mode = newMode;
            activePicker = this;
            activationFrame = Time.frameCount;
            overlayMessage = string.Empty;
            ShowOverlay();
            if (lineRenderer != null)
            {
                ConfigureLineRenderer();
                lineRenderer.enabled = false;
                lineRenderer.startColor = invalidColor;
                lineRenderer.endColor = invalidColor;
            }
        }

        /// <summary>
        /// Leaving the picker armed while disabled would keep the static slot pointing at an
        /// inactive component, so disabling or destroying it always cancels targeting.
        /// </summary>
        private void OnDisable()
        {
            Cancel();
            DestroyOverlay();
        }

        private void OnDestroy()
        {
            Cancel();
            DestroyOverlay();
        }

        /// <summary>
        /// Returns true when the given scene pointer event must be swallowed because targeting owns
        /// it. Presses are turned into attach attempts here, so touch and UI-routed input work
        /// without Update. Rules, in order: every event in the swallow window is consumed; null
        /// data is consumed only while a picker is armed; a pointer pressed during targeting stays
        /// consumed until Up or EndDrag; with no armed, enabled picker the event passes through.
        /// </summary>
        public static bool TryConsumeScenePointerEvent(PointerEventTypes type, PointerEventData data)
        {
            // Inside the swallow window a press on Close still has to work, so it cancels before
            // the event is consumed. Removing its id first stops the matching release from being
            // swallowed as a leftover of a consumed press.
            if (Time.frameCount <= consumeSceneEventsUntilFrame && IsScenePointerEvent(type))
            {
                if (data != null
                    && type == PointerEventTypes.Down
                    && activePicker != null
                    && activePicker.mode != PickMode.None
                    && activePicker.IsScreenPositionOverCloseButton(data.position))
                {
                    consumedPointerIds.Remove(data.pointerId);
                    activePicker.Cancel();
                }

                return true;
            }

            if (data == null)
            {
                return activePicker != null && activePicker.mode != PickMode.None;
            }

            // Events carry the real pointer position for touch and for input routed through the
            // event system, so it is stored here and used by Update in the same frame instead of
            // Input.mousePosition.
            if (activePicker != null && activePicker.mode != PickMode.None)
            {
                activePicker.RecordPointerScreenPosition(data.position);
            }

            int pointerId = data.pointerId;
            // This pointer's press began during targeting. Its later events are swallowed, and the
            // id is dropped on Up or EndDrag so the next press is judged fresh. A new press on
            // Close with a stale id still cancels.
            if (consumedPointerIds.Contains(pointerId))
            {
                if (type == PointerEventTypes.Down && activePicker != null && activePicker.IsScreenPositionOverCloseButton(data.position))
                {
                    consumedPointerIds.Remove(pointerId);
                    consumeSceneEventsUntilFrame = Time.frameCount;
                    activePicker.Cancel();
                    return true;
                }

                if (IsPointerEnd(type))
                {
                    consumedPointerIds.Remove(pointerId);
                }

                return true;
            }

            if (activePicker == null || activePicker.mode == PickMode.None || !activePicker.isActiveAndEnabled)
            {
                return false;
            }

            if (type == PointerEventTypes.Down)
            {
                // The id is added before any branch so that every outcome of this press, cancel or
                // attach, also swallows its drag and release.
                consumedPointerIds.Add(pointerId);
                if (data.button == PointerEventData.InputButton.Right)
                {
                    activePicker.Cancel();
                    return true;
                }

                if (activePicker.IsScreenPositionOverCloseButton(data.position))
                {
                    consumeSceneEventsUntilFrame = Time.frameCount;
                    activePicker.Cancel();
                    return true;
                }

                // The press that started targeting arrives in the activation frame. It is consumed
                // but must not also pick a target.
                if (Time.frameCount == activePicker.activationFrame)
                {
                    return true;
                }

                if (!activePicker.TryAttachAtScreenPosition(data.position))
                {
                    activePicker.SetOverlayMessage(activePicker.GetCurrentInvalidMessage(), true);
                }

                return true;
            }

            // Events outside this set, including BeginDrag, pass through to the scene when they
            // belong to a pointer that is not consumed.
            return IsTargetingPointerEvent(type);
        }

        /// <summary>
        /// Drives targeting each frame while armed. Escape or a right click cancels. A fresh left
        /// click tries Close and then an attach, unless this is the activation frame or
        /// TryConsumeScenePointerEvent already attempted an attach this frame. Otherwise the hover
        /// candidate and preview are refreshed from the current pointer position.
        /// </summary>
        private void Update()
        {
            if (mode == PickMode.None)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Cancel();
                return;
            }

            if (Input.GetMouseButtonDown(1))
            {
                // The swallow window covers the rest of this frame, so the right-click press also
                // fed to TryConsumeScenePointerEvent does not reach the scene after the cancel.
                consumeSceneEventsUntilFrame = Time.frameCount;
                Cancel();
                return;
            }

            // Close is checked before the attach branch below, which would otherwise treat a click
            // on the button as a failed pick and show an error.
            if (Input.GetMouseButtonDown(0)
                && Time.frameCount != activationFrame
                && lastAttachAttemptFrame != Time.frameCount
                && PointerIsOverCloseButton())
            {
                consumeSceneEventsUntilFrame = Time.frameCount;
                Cancel();
                return;
            }

            if (Input.GetMouseButtonDown(0)
                && Time.frameCount != activationFrame
                && lastAttachAttemptFrame != Time.frameCount)
            {
                consumeSceneEventsUntilFrame = Time.frameCount;
                if (!TryAttachAtScreenPosition(Input.mousePosition))
                {
                    SetOverlayMessage(GetCurrentInvalidMessage(), true);
                }

                return;
            }

            var cam = ResolveCamera();
            if (cam == null)
            {
                return;
            }

            // The first out value from FindBestCandidate is the snapped edge point and is what
            // UpdatePreview receives. The second is the raw cursor point and is not used here.
            Vector2 screenPos = GetCurrentPointerScreenPosition();
            var candidate = FindBestCandidate(screenPos, out Vector3 cursorWorld, out Vector3 rayHitPoint);
            hovered = candidate;

            UpdatePreview(candidate, cursorWorld);
            RefreshOverlay(candidate);
        }

        /// <summary>
        /// Runs a full search at the click position, refreshes the preview and panel to match, and
        /// attaches to the candidate. It goes through ProductControllerOptionSmartClamp when one is
        /// present and through the controller directly otherwise. The point passed on is the
        /// snapped edge point. A successful attach cancels targeting. A null candidate or a refused
        /// attach returns false, and the caller then shows the invalid message.
        /// </summary>
        private bool TryAttachAtScreenPosition(Vector2 screenPosition)
        {
            // The frame is stamped before the search so Update does not repeat the attempt for the
            // same click.
            lastAttachAttemptFrame = Time.frameCount;
            RecordPointerScreenPosition(screenPosition);
            var candidate = FindBestCandidate(screenPosition, out Vector3 cursorWorld, out Vector3 rayHitPoint);
            hovered = candidate;
            UpdatePreview(candidate, cursorWorld);
            RefreshOverlay(candidate);
            if (candidate == null)
            {
                return false;
            }

            bool attached = mode == PickMode.Wall
                ? (smartClampOption != null ? smartClampOption.AttachWallTarget(candidate, cursorWorld) : controller.AttachToWallSurface(candidate, cursorWorld))
                : (smartClampOption != null ? smartClampOption.AttachRoofTarget(candidate, cursorWorld) : controller.AttachRoofToClamp(candidate, cursorWorld));
            if (attached)
            {
                Cancel();
            }

            return attached;
        }

        /// <summary>
        /// Pointer event types that the swallow window consumes. It differs from
        /// IsTargetingPointerEvent only by also covering BeginDrag.
        /// </summary>
        private static bool IsScenePointerEvent(PointerEventTypes type)
        {
            return type == PointerEventTypes.Down
                || type == PointerEventTypes.Up
                || type == PointerEventTypes.Click
                || type == PointerEventTypes.BeginDrag
                || type == PointerEventTypes.Drag
                || type == PointerEventTypes.EndDrag;
        }

        private static bool IsTargetingPointerEvent(PointerEventTypes type)
        {
            return type == PointerEventTypes.Down
                || type == PointerEventTypes.Up
                || type == PointerEventTypes.Click
                || type == PointerEventTypes.Drag
                || type == PointerEventTypes.EndDrag;
        }

        private static bool IsPointerEnd(PointerEventTypes type)
        {
            return type == PointerEventTypes.Up || type == PointerEventTypes.EndDrag;
        }

        private bool PointerIsOverCloseButton()
        {
            return IsScreenPositionOverCloseButton(Input.mousePosition);
        }

        /// <summary>
        /// Only the visible overlay's button counts. A null camera is right because the overlay
        /// canvas is ScreenSpaceOverlay, and the rect test then uses raw screen pixels.
        /// </summary>
        private bool IsScreenPositionOverCloseButton(Vector2 screenPosition)
        {
            return overlayCloseRect != null
                && overlayRoot != null
                && overlayRoot.activeSelf
                && RectTransformUtility.RectangleContainsScreenPoint(overlayCloseRect, screenPosition, null);
        }

        private void RecordPointerScreenPosition(Vector2 screenPosition)
        {
            latestPointerScreenPosition = screenPosition;
            latestPointerScreenFrame = Time.frameCount;
        }

        /// <summary>
        /// Prefers the position an event recorded during this frame. Otherwise it falls back to
        /// Input.mousePosition, so a touch position from an earlier frame is never reused.
        /// </summary>
        private Vector2 GetCurrentPointerScreenPosition()
        {
            if (latestPointerScreenFrame != Time.frameCount)
            {
                return Input.mousePosition;
            }

            return latestPointerScreenPosition;
        }

        /// <summary>
        /// Two passes over the same search. The first accepts only surfaces the controller reports
        /// as compatible, and that surface is returned. If none is found, the second pass accepts
        /// any surface of the right role, only to remember it in lastResolvedSurface and to build a
        /// specific incompatibility reason, and it returns null. The first out parameter receives
        /// the snapped point on the surface edge and the second the cursor point in world space.
        /// With no camera both stay at this transform's position.
        /// </summary>
        private SmartClampSurfaceMetadata FindBestCandidate(Vector2 screenPosition, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            hitPoint = transform.position;
            cursorWorld = transform.position;
            lastResolvedSurface = null;
            lastInvalidReason = string.Empty;
            var cam = ResolveCamera();
            if (cam == null)
            {
                lastInvalidReason = L("No scene camera is available for targeting.");
                return null;
            }

            if (FindSurfaceCandidate(screenPosition, cam, requireCompatible: true, out var candidate, out hitPoint, out cursorWorld))
            {
                lastResolvedSurface = candidate;
                return candidate;
            }

            if (FindSurfaceCandidate(screenPosition, cam, requireCompatible: false, out var incompatibleCandidate, out hitPoint, out cursorWorld))
            {
                lastResolvedSurface = incompatibleCandidate;
                lastInvalidReason = BuildIncompatibilityMessage(incompatibleCandidate);
                return null;
            }

            lastInvalidReason = mode == PickMode.Roof ? L("No roof target under cursor.") : L("No backwall target under cursor.");
            return null;
        }

        /// <summary>
        /// Tries four strategies in order and stops at the first hit. They are: a physics ray onto
        /// a product, the product's projected screen bounds containing the pointer, the nearest
        /// projected edge within screenPickRadius pixels, and finally edges passing near the 3D ray
        /// within the mode's aim radius. Earlier strategies need the pointer on the product itself;
        /// later ones tolerate near misses.
        /// </summary>
        private bool FindSurfaceCandidate(Vector2 screenPosition, Camera cam, bool requireCompatible, out SmartClampSurfaceMetadata candidate, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            var ray = cam.ScreenPointToRay(screenPosition);
            if (TryFindCandidateFromClickedProduct(ray, requireCompatible, out candidate, out hitPoint, out cursorWorld))
            {
                return true;
            }

            if (TryFindCandidateFromProjectedBounds(screenPosition, cam, requireCompatible, out candidate, out hitPoint, out cursorWorld))
            {
                return true;
            }

            candidate = FindBestScreenEdgeCandidate(screenPosition, cam, requireCompatible, screenPickRadius, out hitPoint, out cursorWorld);
            if (candidate != null)
            {
                return true;
            }

            if (mode == PickMode.Wall || mode == PickMode.Roof)
            {
                float aimRadius = mode == PickMode.Roof ? roofPickAimRadius : pickAimRadius;
                candidate = FindBestEdgeCandidate(ray, requireCompatible, aimRadius, out hitPoint, out cursorWorld);
                return candidate != null;
            }

            candidate = null;
            hitPoint = transform.position;
            cursorWorld = transform.position;
            return false;
        }

        /// <summary>
        /// Walks every physics hit along the ray, nearest first, because RaycastAll returns hits in
        /// no guaranteed order. Colliders belonging to this clamp's own hierarchy are skipped. The
        /// first product that has a suitable surface wins, even if a farther product has a closer
        /// edge. hitPoint becomes the edge point nearest the hit, and cursorWorld the hit itself.
        /// With no usable hit both stay fallbackCursorDistance along the ray.
        /// </summary>
        private bool TryFindCandidateFromClickedProduct(Ray ray, bool requireCompatible, out SmartClampSurfaceMetadata candidate, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            candidate = null;
            hitPoint = ray.origin + ray.direction * fallbackCursorDistance;
            cursorWorld = hitPoint;

            RaycastHit[] hits = Physics.RaycastAll(ray, maxRayDistance);
            if (hits == null || hits.Length == 0)
            {
                return false;
            }

            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            for (int i = 0; i < hits.Length; i++)
            {
                var hit = hits[i];
                if (hit.collider == null)
                {
                    continue;
                }

                var productController = hit.collider.GetComponentInParent<ProductController>();
                if (productController == null || productController.transform.IsChildOf(transform))
                {
                    continue;
                }

                if (TryFindBestSurfaceOnProduct(productController, hit.point, requireCompatible, out candidate, out hitPoint))
                {
                    cursorWorld = hit.point;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks, among the target-role surfaces under the product, including inactive children,
        /// the one whose edge lies closest to the world point, using the distance measured by
        /// TryProjectToSurfaceEdge. Surfaces under this clamp are excluded. The best edge point
        /// comes out with it, or worldPoint when nothing qualifies.
        /// </summary>
        private bool TryFindBestSurfaceOnProduct(ProductController productController, Vector3 worldPoint, bool requireCompatible, out SmartClampSurfaceMetadata bestSurface, out Vector3 bestEdgePoint)
        {
            bestSurface = null;
            bestEdgePoint = worldPoint;
            float bestDistance = float.MaxValue;

            var surfaces = productController.GetComponentsInChildren<SmartClampSurfaceMetadata>(true);
            for (int i = 0; i < surfaces.Length; i++)
            {
                var surface = surfaces[i];
                if (surface == null || surface.transform.IsChildOf(transform) || !IsTargetRole(surface))
                {
                    continue;
                }

                if (requireCompatible && !IsCompatible(surface))
                {
                    continue;
                }

                if (TryProjectToSurfaceEdge(surface, worldPoint, out var edgePoint, out var distance)
                    && distance < bestDistance)
                {
                    bestDistance = distance;
                    bestSurface = surface;
                    bestEdgePoint = edgePoint;
                }
            }

            return bestSurface != null;
        }

        /// <summary>
        /// Considers only surfaces whose whole owning product, projected to a screen rectangle,
        /// contains the pointer. Among those it keeps the smallest squared pixel distance from the
        /// pointer to the projected edge.
        /// </summary>
        private bool TryFindCandidateFromProjectedBounds(Vector2 screenPosition, Camera cam, bool requireCompatible, out SmartClampSurfaceMetadata candidate, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            candidate = null;
            hitPoint = transform.position;
            cursorWorld = transform.position;
            float bestDistance = float.MaxValue;

            var surfaces = SmartClampSurfaceMetadata.Surfaces;
            for (int i = 0; i < surfaces.Count; i++)
            {
                var surface = surfaces[i];
                if (surface == null || !surface.clampable || surface.edgeStart == null || surface.edgeEnd == null || surface.transform.IsChildOf(transform) || !IsTargetRole(surface))
                {
                    continue;
                }

                if (requireCompatible && !IsCompatible(surface))
                {
                    continue;
                }

                if (!TryGetSurfaceScreenBounds(surface, cam, out Rect screenBounds) || !screenBounds.Contains(screenPosition))
                {
                    continue;
                }

                if (!TryProjectScreenPointToSurfaceEdge(surface, cam, screenPosition, out var edgePoint, out float screenDistance))
                {
                    continue;
                }

                // Adds a small tie-breaker that favors products with smaller projected rectangles
                // when edges are about equally near. For a 400 by 300 px rectangle, sqrMagnitude
                // is 250000, which adds 0.25 to a squared pixel distance.
                float distance = screenDistance + (screenBounds.size.sqrMagnitude * 0.000001f);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    candidate = surface;
                    hitPoint = edgePoint;
                    cursorWorld = edgePoint;
                }
            }

            return candidate != null;
        }

        /// <summary>
        /// Measures the whole product that owns the surface rather than the surface itself. Without
        /// an owner it falls back to the hierarchy root.
        /// </summary>
        private bool TryGetSurfaceScreenBounds(SmartClampSurfaceMetadata surface, Camera cam, out Rect screenBounds)
        {
            screenBounds = default;
            if (surface == null || cam == null)
            {
                return false;
            }

            var root = surface.OwnerProductController != null ? surface.OwnerProductController.transform : surface.transform.root != null ? surface.transform.root : surface.transform;
            if (!TryGetWorldBounds(root, out Bounds worldBounds))
            {
                return false;
            }

            return TryProjectBoundsToScreen(worldBounds, cam, out screenBounds);
        }

        /// <summary>
        /// Union of every enabled collider's bounds under root, including components on inactive
        /// children. Renderers are used only when no enabled collider exists, so collider and
        /// renderer bounds are never mixed. Returns false when neither contributes.
        /// </summary>
        private static bool TryGetWorldBounds(Transform root, out Bounds worldBounds)
        {
            worldBounds = default;
            if (root == null)
            {
                return false;
            }

            bool hasBounds = false;
            var colliders = root.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                var collider = colliders[i];
                if (collider == null || !collider.enabled)
                {
                    continue;
                }

                if (hasBounds)
                {
                    worldBounds.Encapsulate(collider.bounds);
                }
                else
                {
                    worldBounds = collider.bounds;
                    hasBounds = true;
                }
            }

            if (hasBounds)
            {
                return true;
            }

            var renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (renderer == null || !renderer.enabled)
                {
                    continue;
                }

                if (hasBounds)
                {
                    worldBounds.Encapsulate(renderer.bounds);
                }
                else
                {
                    worldBounds = renderer.bounds;
                    hasBounds = true;
                }
            }

            return hasBounds;
        }

        /// <summary>
        /// Projects all eight corners of the box and takes their min and max screen coordinates.
        /// Corners at or behind the camera plane (z &lt;= 0) are skipped, so a box partly behind
        /// the camera yields the rectangle of its visible corners only. A rectangle 1 px or less in
        /// either direction counts as failure.
        /// </summary>
        private static bool TryProjectBoundsToScreen(Bounds bounds, Camera cam, out Rect screenBounds)
        {
            screenBounds = default;
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            bool hasCorner = false;
            Vector2 min = Vector2.zero;
            Vector2 max = Vector2.zero;

            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 corner = center + Vector3.Scale(extents, new Vector3(x, y, z));
                        Vector3 screenPoint = cam.WorldToScreenPoint(corner);
                        if (screenPoint.z <= 0f)
                        {
                            continue;
                        }

                        Vector2 point = new Vector2(screenPoint.x, screenPoint.y);
                        if (!hasCorner)
                        {
                            min = point;
                            max = point;
                            hasCorner = true;
                        }
                        else
                        {
                            min = Vector2.Min(min, point);
                            max = Vector2.Max(max, point);
                        }
                    }
                }
            }

            if (!hasCorner)
            {
                return false;
            }

            screenBounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return screenBounds.width > 1f && screenBounds.height > 1f;
        }

        /// <summary>
        /// Projects both edge ends to the screen and clamps the pointer's projection onto that 2D
        /// segment. The resulting t is applied to the world endpoints. Example: with ends at
        /// (100,100) and (300,100) and the pointer at (150,140), t is 10000/40000 = 0.25, the
        /// projected point is (150,100) and screenDistance is 1600, a squared pixel value. It fails
        /// when either end is behind the camera or the projected edge is shorter than 0.01 px.
        /// </summary>
        private static bool TryProjectScreenPointToSurfaceEdge(SmartClampSurfaceMetadata surface, Camera cam, Vector2 screenPosition, out Vector3 edgePoint, out float screenDistance)
        {
            edgePoint = Vector3.zero;
            screenDistance = float.MaxValue;

            Vector3 startWorld = surface.edgeStart.position;
            Vector3 endWorld = surface.edgeEnd.position;
            Vector3 startScreen = cam.WorldToScreenPoint(startWorld);
            Vector3 endScreen = cam.WorldToScreenPoint(endWorld);
            if (startScreen.z <= 0f || endScreen.z <= 0f)
            {
                return false;
            }

            var start = new Vector2(startScreen.x, startScreen.y);
            var end = new Vector2(endScreen.x, endScreen.y);
            var segment = end - start;
            float sqrLength = segment.sqrMagnitude;
            if (sqrLength <= 0.0001f)
            {
                return false;
            }

            float t = Mathf.Clamp01(Vector2.Dot(screenPosition - start, segment) / sqrLength);
            var projected = start + segment * t;
            screenDistance = (screenPosition - projected).sqrMagnitude;
            edgePoint = Vector3.Lerp(startWorld, endWorld, t);
            return true;
        }

        /// <summary>
        /// Keeps the surface whose projected edge lies nearest the pointer, strictly within
        /// maxScreenPickRadius pixels. With no match it returns null, and both out points are this
        /// transform's position.
        /// </summary>
        private SmartClampSurfaceMetadata FindBestScreenEdgeCandidate(Vector2 screenPosition, Camera cam, bool requireCompatible, float maxScreenPickRadius, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            SmartClampSurfaceMetadata bestCandidate = null;
            float bestSqrDistance = maxScreenPickRadius * maxScreenPickRadius;
            Vector3 bestEdgePoint = transform.position;

            var surfaces = SmartClampSurfaceMetadata.Surfaces;
            for (int i = 0; i < surfaces.Count; i++)
            {
                var surface = surfaces[i];
                if (surface == null || !surface.clampable || surface.edgeStart == null || surface.edgeEnd == null || surface.transform.IsChildOf(transform) || !IsTargetRole(surface))
                {
                    continue;
                }

                if (requireCompatible && !IsCompatible(surface))
                {
                    continue;
                }

                if (!TryProjectScreenPointToSurfaceEdge(surface, cam, screenPosition, out var edgePoint, out float screenDistance))
                {
                    continue;
                }

                if (screenDistance < bestSqrDistance)
                {
                    bestSqrDistance = screenDistance;
                    bestCandidate = surface;
                    bestEdgePoint = edgePoint;
                }
            }

            hitPoint = bestEdgePoint;
            cursorWorld = bestEdgePoint;
            return bestCandidate;
        }

        /// <summary>
        /// Clamps the world point onto the edge segment and reports the squared distance. For walls
        /// the component along the surface's up axis is removed first, so height along a vertical
        /// wall does not count. Example: edge from (0,0,0) to (2,0,0), point (0.5,1,0.3) and up
        /// (0,1,0): t = 0.25, edge point (0.5,0,0), delta (0,1,0.3) becomes (0,0,0.3), and the
        /// squared distance is 0.09. Edges shorter than about 0.001 units fail.
        /// </summary>
        private bool TryProjectToSurfaceEdge(SmartClampSurfaceMetadata surface, Vector3 worldPoint, out Vector3 edgePoint, out float sqrDistance)
        {
            edgePoint = worldPoint;
            sqrDistance = float.MaxValue;
            if (surface == null || surface.edgeStart == null || surface.edgeEnd == null)
            {
                return false;
            }

            Vector3 a = surface.edgeStart.position;
            Vector3 b = surface.edgeEnd.position;
            Vector3 segment = b - a;
            float sqrLength = segment.sqrMagnitude;
            if (sqrLength <= 0.000001f)
            {
                return false;
            }

            float t = Mathf.Clamp01(Vector3.Dot(worldPoint - a, segment) / sqrLength);
            edgePoint = a + segment * t;
            Vector3 delta = worldPoint - edgePoint;
            if (surface.role == SmartClampSurfaceRole.Wall)
            {
                Vector3 surfaceUp = surface.transform.up.sqrMagnitude > 0.000001f
                    ? surface.transform.up.normalized
                    : Vector3.up;
                delta = Vector3.ProjectOnPlane(delta, surfaceUp);
            }

            sqrDistance = delta.sqrMagnitude;
            return true;
        }

        /// <summary>
        /// Last-resort 3D search that compares the ray and each edge at their closest points,
        /// within the aim radius. Points at or behind the ray origin, or farther than
        /// maxRayDistance, are rejected. hitPoint is the point on the edge and cursorWorld the
        /// matching point on the ray. With no match both default to fallbackCursorDistance along
        /// the ray.
        /// </summary>
        private SmartClampSurfaceMetadata FindBestEdgeCandidate(Ray ray, bool requireCompatible, float maxPickAimRadius, out Vector3 hitPoint, out Vector3 cursorWorld)
        {
            SmartClampSurfaceMetadata bestCandidate = null;
            float bestSqrDist = maxPickAimRadius * maxPickAimRadius;
            Vector3 bestPoint = ray.origin + ray.direction * fallbackCursorDistance;
            float bestRayT = fallbackCursorDistance;

            var surfaces = SmartClampSurfaceMetadata.Surfaces;
            for (int i = 0; i < surfaces.Count; i++)
            {
                var surface = surfaces[i];
                if (surface == null || !surface.clampable || surface.edgeStart == null || surface.edgeEnd == null || !IsTargetRole(surface))
                {
                    continue;
                }

                if (requireCompatible && !IsCompatible(surface))
                {
                    continue;
                }

                Vector3 a = surface.edgeStart.position;
                Vector3 b = surface.edgeEnd.position;
                ClosestPointsRayToSegment(ray, a, b, out float rayT, out Vector3 segPoint);
                if (rayT <= 0f || rayT > maxRayDistance)
                {
                    continue;
                }

                Vector3 rayPoint = ray.origin + ray.direction * rayT;
                float sqrDist = (segPoint - rayPoint).sqrMagnitude;
                if (sqrDist < bestSqrDist)
                {
                    bestSqrDist = sqrDist;
                    bestCandidate = surface;
                    bestPoint = segPoint;
                    bestRayT = rayT;
                }
            }

            hitPoint = bestPoint;
            cursorWorld = ray.origin + ray.direction * bestRayT;
            return bestCandidate;
        }

        /// <summary>
        /// Closest points between a ray (t &gt;= 0) and the segment a to b, using the usual
        /// two-line solution followed by clamping. A degenerate segment reduces to projecting a
        /// onto the ray. Near-parallel lines (denominator at most 1e-6) start from the ray origin.
        /// When the segment parameter falls outside 0..1 it is clamped to the nearer end, and the
        /// ray parameter is recomputed for that end, so both outputs stay consistent.
        /// </summary>
        private static void ClosestPointsRayToSegment(Ray ray, Vector3 a, Vector3 b, out float rayT, out Vector3 segPoint)
        {
            var d1 = ray.direction;
            var d2 = b - a;
            var r = ray.origin - a;
            float aa = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float d3 = Vector3.Dot(d2, r);

            if (e <= 0.000001f)
            {
                rayT = Mathf.Max(0f, -Vector3.Dot(d1, r) / Mathf.Max(aa, 0.000001f));
                segPoint = a;
                return;
            }

            float bb = Vector3.Dot(d1, d2);
            float d = Vector3.Dot(d1, r);
            float denom = aa * e - bb * bb;
            float tRay;
            if (denom > 0.000001f)
            {
                tRay = Mathf.Clamp((bb * d3 - d * e) / denom, 0f, float.PositiveInfinity);
            }
            else
            {
                tRay = 0f;
            }

            float tSeg = (bb * tRay + d3) / e;
            if (tSeg < 0f)
            {
                tSeg = 0f;
                tRay = Mathf.Max(0f, -d / Mathf.Max(aa, 0.000001f));
            }
            else if (tSeg > 1f)
            {
                tSeg = 1f;
                tRay = Mathf.Max(0f, (bb - d) / Mathf.Max(aa, 0.000001f));
            }

            rayT = tRay;
            segPoint = a + d2 * tSeg;
        }

        /// <summary>
        /// Delegates the compatibility rule to the controller's wall or roof check. A missing
        /// controller makes every surface incompatible, so only the second, message-only pass of
        /// FindBestCandidate can resolve one.
        /// </summary>
        private bool IsCompatible(SmartClampSurfaceMetadata surface)
        {
            if (controller == null || surface == null)
            {
                return false;
            }

            return mode == PickMode.Wall
                ? controller.IsWallSurfaceCompatible(surface)
                : controller.IsRoofSurfaceCompatible(surface);
        }

        private bool IsTargetRole(SmartClampSurfaceMetadata surface)
        {
            if (surface == null)
            {
                return false;
            }

            return mode == PickMode.Wall
                ? surface.role == SmartClampSurfaceRole.Wall
                : surface.role == SmartClampSurfaceRole.Roof;
        }

        /// <summary>
        /// Prefers the specific reason from the latest search and falls back to the generic
        /// per-mode text.
        /// </summary>
        private string GetCurrentInvalidMessage()
        {
            if (!string.IsNullOrEmpty(lastInvalidReason))
            {
                return lastInvalidReason;
            }

            return GetGenericIncompatibleMessage();
        }

        private string GetGenericIncompatibleMessage()
        {
            return mode == PickMode.Roof
                ? L("That is not a compatible roof. Click a compatible target or Close.")
                : L("That is not a compatible backwall. Click a compatible target or Close.");
        }

        /// <summary>
        /// For wall surfaces the message names which clamp variants suit that backwall kind, ELB or
        /// any other. Roof surfaces get one generic message. The surface's display name fills the
        /// {0} placeholder.
        /// </summary>
        private string BuildIncompatibilityMessage(SmartClampSurfaceMetadata surface)
        {
            if (surface == null)
            {
                return GetGenericIncompatibleMessage();
            }

            string targetName = surface.TargetDisplayName;
            if (surface.role == SmartClampSurfaceRole.Wall)
            {
                if (surface.kind == SmartClampSurfaceKind.ELB)
                {
                    return L("{0} is an ELB/Lightbox backwall. Use ELB to EGF or ELB to ELB for this backwall.", targetName);
                }

                return L("{0} is an EGF/GrandFabric backwall. Use EGF to EGF or EGF to ELB for this backwall.", targetName);
            }

            return L("{0} cannot connect to this clamp's current backwall side.", targetName);
        }

        /// <summary>
        /// Localizes through Core_old and falls back to formatting the key itself when localization
        /// is missing or throws. So L("{0} cannot connect to this clamp's current backwall side.",
        /// "Roof A") yields the English sentence with "Roof A" inserted.
        /// </summary>
        private static string L(string textKey, params object[] args)
        {
            try
            {
                var localization = Core_old.GetLocalization();
                if (localization != null)
                {
                    return localization.Localize(new LocalizationKeyKeeper(textKey), args);
                }
            }
            catch
            {
            }

            return args != null && args.Length > 0 ? string.Format(textKey, args) : textKey;
        }

        /// <summary>
        /// Draws the tether from the clamp's wall or roof socket to the snap point, a diamond at
        /// the snap point and a short highlight along the target edge. It uses the valid color for
        /// a compatible surface and the invalid color for one found only by the incompatible pass.
        /// The socket falls back to this transform's position. Any point that cannot be mapped onto
        /// the overlay hides all three graphics.
        /// </summary>
        private void UpdatePreview(SmartClampSurfaceMetadata compatibleSurface, Vector3 resolvedHitPoint)
        {
            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }

            EnsureOverlay();
            if (overlayLineRect == null || overlayLineImage == null)
            {
                return;
            }

            var displaySurface = compatibleSurface != null ? compatibleSurface : lastResolvedSurface;
            if (displaySurface == null)
            {
                HidePreviewGraphics();
                return;
            }

            Vector3 socketWorld;
            if (mode == PickMode.Wall)
            {
                if (!controller.TryGetWallSocketWorld(out socketWorld))
                {
                    socketWorld = transform.position;
                }
            }
            else
            {
                if (!controller.TryGetRoofSocketWorld(out socketWorld))
                {
                    socketWorld = transform.position;
                }
            }

            var cam = ResolveCamera();
            if (cam == null)
            {
                HidePreviewGraphics();
                return;
            }

            Vector3 snapWorld = GetPreviewSnapPoint(displaySurface, resolvedHitPoint);
            if (!TryWorldToOverlayLocal(cam, socketWorld, out var socketLocal)
                || !TryWorldToOverlayLocal(cam, snapWorld, out var snapLocal))
            {
                HidePreviewGraphics();
                return;
            }

            Color previewColor = compatibleSurface != null ? validColor : invalidColor;
            DrawOverlayLine(overlayLineRect, overlayLineImage, socketLocal, snapLocal, previewLineThickness, previewColor, hideWhenShort: true);
            DrawSnapDot(snapLocal, previewColor);
            DrawEdgeHighlight(displaySurface, snapWorld, cam, previewColor);
        }

        /// <summary>
        /// Returns the resolved point as it is, so the dot sits exactly where the candidate search
        /// snapped.
        /// </summary>
        private Vector3 GetPreviewSnapPoint(SmartClampSurfaceMetadata surface, Vector3 resolvedHitPoint)
        {
            return resolvedHitPoint;
        }

        /// <summary>
        /// Converts a world point into the overlay canvas's local space. Points at or behind the
        /// camera fail instead of mirroring onto the screen. A null event camera matches the
        /// ScreenSpaceOverlay canvas.
        /// </summary>
        private bool TryWorldToOverlayLocal(Camera cam, Vector3 worldPosition, out Vector2 localPosition)
        {
            localPosition = Vector2.zero;
            if (cam == null || overlayCanvasRect == null)
            {
                return false;
            }

            Vector3 screenPoint = cam.WorldToScreenPoint(worldPosition);
            if (screenPoint.z <= 0f)
            {
                return false;
            }

            return RectTransformUtility.ScreenPointToLocalPointInRectangle(
                overlayCanvasRect,
                new Vector2(screenPoint.x, screenPoint.y),
                null,
                out localPosition);
        }

        /// <summary>
        /// Stretches a plain Image into a line. The rect's pivot is at its left-middle, so placing
        /// it at the start and setting its width to the length spans the segment, and rotation by
        /// the angle of the delta aims it. For a delta of (30,40) the width becomes 50 and the
        /// rotation about 53.13 degrees. Width and thickness are kept at least 1.
        /// </summary>
        private void DrawOverlayLine(RectTransform rect, Image image, Vector2 startLocal, Vector2 endLocal, float thickness, Color color, bool hideWhenShort)
        {
            if (rect == null || image == null)
            {
                return;
            }

            Vector2 delta = endLocal - startLocal;
            if (hideWhenShort && delta.sqrMagnitude < 1f)
            {
                rect.gameObject.SetActive(false);
                return;
            }

            image.color = color;
            rect.gameObject.SetActive(true);
            rect.anchoredPosition = startLocal;
            rect.sizeDelta = new Vector2(Mathf.Max(1f, delta.magnitude), Mathf.Max(1f, thickness));
            rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// A square rotated 45 degrees to appear as a diamond, never smaller than 4 units.
        /// </summary>
        private void DrawSnapDot(Vector2 snapLocal, Color color)
        {
            if (overlaySnapDotRect == null || overlaySnapDotImage == null)
            {
                return;
            }

            overlaySnapDotImage.color = color;
            overlaySnapDotRect.gameObject.SetActive(true);
            overlaySnapDotRect.anchoredPosition = snapLocal;
            overlaySnapDotRect.sizeDelta = Vector2.one * Mathf.Max(4f, previewDotSize);
            overlaySnapDotRect.localRotation = Quaternion.Euler(0f, 0f, 45f);
        }

        private void DrawEdgeHighlight(SmartClampSurfaceMetadata surface, Vector3 snapWorld, Camera cam, Color color)
        {
            if (overlayEdgeRect == null || overlayEdgeImage == null || !TryGetPreviewEdgeSegment(surface, snapWorld, out Vector3 startWorld, out Vector3 endWorld)
                || !TryWorldToOverlayLocal(cam, startWorld, out Vector2 startLocal)
                || !TryWorldToOverlayLocal(cam, endWorld, out Vector2 endLocal))
            {
                if (overlayEdgeRect != null)
                {
                    overlayEdgeRect.gameObject.SetActive(false);
                }
                return;
            }

            Color edgeColor = color;
            // Alpha is capped at 0.7 so the edge highlight reads as a softer band under the
            // tether.
            edgeColor.a = Mathf.Min(edgeColor.a, 0.7f);
            DrawOverlayLine(overlayEdgeRect, overlayEdgeImage, startLocal, endLocal, previewEdgeThickness, edgeColor, hideWhenShort: false);
        }

        /// <summary>
        /// Centers a segment of previewEdgeHighlightLength on the snap point's projection onto the
        /// edge, in normalized edge units. For a 2 unit edge and length 0.35, the half length is
        /// 0.0875. At t = 0.5 the segment runs from 0.4125 to 0.5875. Near an end it is clamped and
        /// so shorter, and below 0.001 it is dropped.
        /// </summary>
        private bool TryGetPreviewEdgeSegment(SmartClampSurfaceMetadata surface, Vector3 snapWorld, out Vector3 startWorld, out Vector3 endWorld)
        {
            startWorld = Vector3.zero;
            endWorld = Vector3.zero;
            if (surface == null || surface.edgeStart == null || surface.edgeEnd == null)
            {
                return false;
            }

            Vector3 edgeStartWorld = surface.edgeStart.position;
            Vector3 edgeEndWorld = surface.edgeEnd.position;
            Vector3 edgeDelta = edgeEndWorld - edgeStartWorld;
            float edgeLength = edgeDelta.magnitude;
            if (edgeLength <= 0.0001f)
            {
                return false;
            }

            float t = Mathf.Clamp01(Vector3.Dot(snapWorld - edgeStartWorld, edgeDelta) / (edgeLength * edgeLength));
            float halfLengthInNormalized = Mathf.Clamp01(Mathf.Max(0.01f, previewEdgeHighlightLength) * 0.5f / edgeLength);
            float startT = Mathf.Clamp01(t - halfLengthInNormalized);
            float endT = Mathf.Clamp01(t + halfLengthInNormalized);
            if (endT - startT < 0.001f)
            {
                return false;
            }

            startWorld = Vector3.Lerp(edgeStartWorld, edgeEndWorld, startT);
            endWorld = Vector3.Lerp(edgeStartWorld, edgeEndWorld, endT);
            return true;
        }

        private void HidePreviewGraphics()
        {
            if (overlayLineRect != null)
            {
                overlayLineRect.gameObject.SetActive(false);
            }
            if (overlayEdgeRect != null)
            {
                overlayEdgeRect.gameObject.SetActive(false);
            }
            if (overlaySnapDotRect != null)
            {
                overlaySnapDotRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets up a two-point world-space line with a visible width when none was given, and
        /// assigns the shared material when a shader can be found.
        /// </summary>
        private void ConfigureLineRenderer()
        {
            if (lineRenderer == null)
            {
                return;
            }

            lineRenderer.useWorldSpace = true;
            lineRenderer.positionCount = 2;
            if (lineRenderer.startWidth <= 0f)
            {
                lineRenderer.startWidth = 0.015f;
            }

            if (lineRenderer.endWidth <= 0f)
            {
                lineRenderer.endWidth = lineRenderer.startWidth;
            }

            var material = GetLineMaterial();
            if (material != null)
            {
                lineRenderer.sharedMaterial = material;
            }
        }

        /// <summary>
        /// Tries Sprites/Default and then Unlit/Color. When neither shader exists it returns null,
        /// and the LineRenderer keeps its current material.
        /// </summary>
        private static Material GetLineMaterial()
        {
            if (sharedLineMaterial != null)
            {
                return sharedLineMaterial;
            }

            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                shader = Shader.Find("Unlit/Color");
            }

            if (shader == null)
            {
                return null;
            }

            sharedLineMaterial = new Material(shader);
            sharedLineMaterial.hideFlags = HideFlags.DontSave;
            return sharedLineMaterial;
        }

        /// <summary>
        /// EnsureOverlay creates the overlay inactive, so it is activated here before the refresh,
        /// which does nothing on a hidden overlay.
        /// </summary>
        private void ShowOverlay()
        {
            EnsureOverlay();
            if (overlayRoot != null)
            {
                overlayRoot.SetActive(true);
                RefreshOverlay(hovered);
            }
        }

        private void HideOverlay()
        {
            if (overlayRoot != null)
            {
                overlayRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Drops every cached overlay reference together with the object, so later null checks see
        /// the overlay as gone and EnsureOverlay rebuilds it. Destroy is deferred in play mode,
        /// which is why references are cleared here rather than relying on Unity's null.
        /// </summary>
        private void DestroyOverlay()
        {
            if (overlayRoot != null)
            {
                DestroyOverlayObject(overlayRoot);
                overlayRoot = null;
                overlayStateImage = null;
                overlayModeText = null;
                overlayTargetText = null;
                overlayMessageText = null;
                overlayCanvasRect = null;
                overlayLineRect = null;
                overlayLineImage = null;
                overlayEdgeRect = null;
                overlayEdgeImage = null;
                overlaySnapDotRect = null;
                overlaySnapDotImage = null;
                overlayCloseRect = null;
                lastResolvedSurface = null;
            }
        }

        private void SetOverlayMessage(string message, bool isError)
        {
            overlayMessage = message ?? string.Empty;
            overlayMessageIsError = isError;
            RefreshOverlay(hovered);
        }

        /// <summary>
        /// Updates the panel only while it is visible. A valid candidate clears a pending error so
        /// the panel stops showing it once the pointer finds a valid target. Without a stored
        /// message, an incompatible surface shows its reason. With no surface at all, only the hint
        /// to choose a highlighted target remains.
        /// </summary>
        private void RefreshOverlay(SmartClampSurfaceMetadata candidate)
        {
            if (overlayRoot == null || !overlayRoot.activeSelf)
            {
                return;
            }

            bool valid = candidate != null;
            if (valid && overlayMessageIsError)
            {
                overlayMessage = string.Empty;
                overlayMessageIsError = false;
            }
            if (overlayStateImage != null)
            {
                overlayStateImage.color = valid ? validColor : invalidColor;
            }

            if (overlayModeText != null)
            {
                overlayModeText.text = mode == PickMode.Roof ? L("Select Roof") : L("Select Backwall");
            }

            if (overlayTargetText != null)
            {
                overlayTargetText.text = valid
                    ? candidate.TargetDisplayName
                    : lastResolvedSurface != null
                        ? L("Not compatible")
                        : mode == PickMode.Roof ? L("Choose highlighted roof") : L("Choose highlighted backwall");
                overlayTargetText.color = valid
                    ? new Color(0.08f, 0.45f, 0.22f, 1f)
                    : new Color(0.65f, 0.08f, 0.08f, 1f);
            }

            if (overlayMessageText != null)
            {
                overlayMessageText.text = string.IsNullOrEmpty(overlayMessage)
                    ? lastResolvedSurface != null && !valid ? GetCurrentInvalidMessage() : string.Empty
                    : overlayMessage;
                overlayMessageText.color = overlayMessageIsError
                    ? new Color(0.75f, 0.08f, 0.08f, 1f)
                    : new Color(0.25f, 0.25f, 0.25f, 1f);
            }
        }

        /// <summary>
        /// Builds the overlay lazily, once per targeting session, after removing any active overlay
        /// with the same name left by another picker. Preview graphics come first among the
        /// children so the panel draws over them. Every graphic except the Close button has
        /// raycastTarget off, so only Close takes UI clicks. The CanvasScaler matches 1280 by 720,
        /// and sortingOrder 5000 keeps the overlay above other canvases with lower order. The root
        /// stays inactive until ShowOverlay.
        /// </summary>
        private void EnsureOverlay()
        {
            if (overlayRoot != null)
            {
                return;
            }

            DestroyStaleActiveOverlay();

            overlayRoot = new GameObject(OverlayRootName);
            overlayRoot.hideFlags = HideFlags.DontSave;
            overlayCanvasRect = overlayRoot.AddComponent<RectTransform>();
            overlayCanvasRect.anchorMin = Vector2.zero;
            overlayCanvasRect.anchorMax = Vector2.one;
            overlayCanvasRect.offsetMin = Vector2.zero;
            overlayCanvasRect.offsetMax = Vector2.zero;

            var canvas = overlayRoot.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 5000;

            var scaler = overlayRoot.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1280f, 720f);

            overlayRoot.AddComponent<GraphicRaycaster>();

            var edgeGo = new GameObject("Edge Preview");
            edgeGo.transform.SetParent(overlayRoot.transform, false);
            overlayEdgeRect = edgeGo.AddComponent<RectTransform>();
            // The left-middle pivot lets DrawOverlayLine anchor edge and tether at their start
            // point. The dot below is centered on its point instead.
            ConfigurePreviewGraphicRect(overlayEdgeRect, new Vector2(1f, previewEdgeThickness), new Vector2(0f, 0.5f));
            overlayEdgeImage = edgeGo.AddComponent<Image>();
            overlayEdgeImage.color = invalidColor;
            overlayEdgeImage.raycastTarget = false;
            edgeGo.SetActive(false);

            var lineGo = new GameObject("Snap Tether");
            lineGo.transform.SetParent(overlayRoot.transform, false);
            overlayLineRect = lineGo.AddComponent<RectTransform>();
            ConfigurePreviewGraphicRect(overlayLineRect, new Vector2(1f, previewLineThickness), new Vector2(0f, 0.5f));
            overlayLineImage = lineGo.AddComponent<Image>();
            overlayLineImage.color = invalidColor;
            overlayLineImage.raycastTarget = false;
            lineGo.SetActive(false);

            var dotGo = new GameObject("Snap Dot");
            dotGo.transform.SetParent(overlayRoot.transform, false);
            overlaySnapDotRect = dotGo.AddComponent<RectTransform>();
            ConfigurePreviewGraphicRect(overlaySnapDotRect, Vector2.one * previewDotSize, new Vector2(0.5f, 0.5f));
            overlaySnapDotImage = dotGo.AddComponent<Image>();
            overlaySnapDotImage.color = invalidColor;
            overlaySnapDotImage.raycastTarget = false;
            dotGo.SetActive(false);

            var panelGo = new GameObject("Panel");
            panelGo.transform.SetParent(overlayRoot.transform, false);
            var panelRect = panelGo.AddComponent<RectTransform>();
            panelRect.anchorMin = new Vector2(0.5f, 0f);
            panelRect.anchorMax = new Vector2(0.5f, 0f);
            panelRect.pivot = new Vector2(0.5f, 0f);
            panelRect.anchoredPosition = new Vector2(0f, 18f);
            panelRect.sizeDelta = new Vector2(390f, 64f);
            var panelImage = panelGo.AddComponent<Image>();
            panelImage.color = new Color(1f, 1f, 1f, 0.96f);
            panelImage.raycastTarget = false;

            var stateGo = new GameObject("State");
            stateGo.transform.SetParent(panelGo.transform, false);
            var stateRect = stateGo.AddComponent<RectTransform>();
            stateRect.anchorMin = new Vector2(0f, 0f);
            stateRect.anchorMax = new Vector2(0f, 1f);
            stateRect.pivot = new Vector2(0f, 0.5f);
            stateRect.anchoredPosition = Vector2.zero;
            stateRect.sizeDelta = new Vector2(4f, 0f);
            overlayStateImage = stateGo.AddComponent<Image>();
            overlayStateImage.color = invalidColor;
            overlayStateImage.raycastTarget = false;

            overlayModeText = CreateOverlayText(panelGo.transform, "Mode", new Vector2(18f, -10f), new Vector2(220f, 22f), 15, FontStyles.Bold);
            overlayTargetText = CreateOverlayText(panelGo.transform, "Target", new Vector2(18f, -34f), new Vector2(250f, 18f), 12, FontStyles.Normal);
            overlayMessageText = CreateOverlayText(panelGo.transform, "Message", new Vector2(18f, -50f), new Vector2(250f, 12f), 9, FontStyles.Normal);

            var closeGo = new GameObject("Close");
            closeGo.transform.SetParent(panelGo.transform, false);
            var closeRect = closeGo.AddComponent<RectTransform>();
            closeRect.anchorMin = new Vector2(1f, 0.5f);
            closeRect.anchorMax = new Vector2(1f, 0.5f);
            closeRect.pivot = new Vector2(1f, 0.5f);
            closeRect.anchoredPosition = new Vector2(-12f, 0f);
            closeRect.sizeDelta = new Vector2(72f, 34f);
            overlayCloseRect = closeRect;
            var closeImage = closeGo.AddComponent<Image>();
            closeImage.color = new Color(0.08f, 0.58f, 0.28f, 1f);
            closeImage.raycastTarget = true;
            var closeButton = closeGo.AddComponent<Button>();
            closeButton.targetGraphic = closeImage;
            // The button also cancels through the normal UI click path, besides the screen-rect
            // checks done in Update and TryConsumeScenePointerEvent.
            closeButton.onClick.AddListener(Cancel);

            var closeText = CreateOverlayText(closeGo.transform, "Label", Vector2.zero, Vector2.zero, 12, FontStyles.Bold);
            var closeTextRect = closeText.GetComponent<RectTransform>();
            closeTextRect.anchorMin = Vector2.zero;
            closeTextRect.anchorMax = Vector2.one;
            closeTextRect.offsetMin = Vector2.zero;
            closeTextRect.offsetMax = Vector2.zero;
            closeText.alignment = TextAlignmentOptions.Center;
            closeText.text = L("Close");
            closeText.color = Color.white;

            overlayRoot.SetActive(false);
        }

        /// <summary>
        /// Anchoring at the canvas center puts anchoredPosition in the same space as the local
        /// points from TryWorldToOverlayLocal, because the overlay root keeps the default center
        /// pivot.
        /// </summary>
        private static void ConfigurePreviewGraphicRect(RectTransform rect, Vector2 size, Vector2 pivot)
        {
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = pivot;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = size;
        }

        /// <summary>
        /// GameObject.Find only returns active objects, so an inactive leftover overlay is not
        /// removed here.
        /// </summary>
        private void DestroyStaleActiveOverlay()
        {
            var existing = GameObject.Find(OverlayRootName);
            if (existing != null && existing != overlayRoot)
            {
                DestroyOverlayObject(existing);
            }
        }

        /// <summary>
        /// Resets all static targeting state, including any pending swallowing, and destroys every
        /// object named like the overlay in a valid scene, active or not.
        /// Resources.FindObjectsOfTypeAll also returns assets, and the scene check excludes them.
        /// </summary>
        private static void DestroyAllTargetingOverlays()
        {
            if (activePicker != null)
            {
                activePicker.mode = PickMode.None;
                activePicker.hovered = null;
                if (activePicker.lineRenderer != null)
                {
                    activePicker.lineRenderer.enabled = false;
                }
            }

            activePicker = null;
            consumedPointerIds.Clear();
            consumeSceneEventsUntilFrame = -1;

            var rects = Resources.FindObjectsOfTypeAll<RectTransform>();
            for (int i = 0; i < rects.Length; i++)
            {
                var rect = rects[i];
                if (rect == null || rect.name != OverlayRootName || rect.gameObject.scene.IsValid() == false)
                {
                    continue;
                }

                DestroyOverlayObject(rect.gameObject);
            }
        }

        /// <summary>
        /// Destroy is only allowed in play mode and takes effect at the end of the frame. Outside
        /// play mode DestroyImmediate is needed.
        /// </summary>
        private static void DestroyOverlayObject(GameObject target)
        {
            if (target == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Object.Destroy(target);
            }
            else
            {
                Object.DestroyImmediate(target);
            }
        }

        /// <summary>
        /// Anchors text at the parent's top-left, so the negative y positions used by EnsureOverlay
        /// move each line down from the panel's top edge.
        /// </summary>
        private TMP_Text CreateOverlayText(Transform parent, string name, Vector2 anchoredPosition, Vector2 size, int fontSize, FontStyles fontStyle)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rect = go.AddComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = size;

            var text = go.AddComponent<TextMeshProUGUI>();
            text.fontSize = fontSize;
            text.fontStyle = fontStyle;
            text.alignment = TextAlignmentOptions.Left;
            text.color = new Color(0.12f, 0.12f, 0.12f, 1f);
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// Reuses the cached camera while it stays active and enabled. Otherwise it tries, in
        /// order, the scene camera from Root's camera controller (exceptions ignored), then
        /// Camera.main, then the first active camera. If all fail it returns whatever Camera.main
        /// gave, possibly null, and callers treat null as no camera.
        /// </summary>
        private Camera ResolveCamera()
        {
            if (cachedCamera != null && cachedCamera.isActiveAndEnabled)
            {
                return cachedCamera;
            }

            try
            {
                if (Root.Root.CameraController != null && Root.Root.CameraController.SceneCamera != null)
                {
                    cachedCamera = Root.Root.CameraController.SceneCamera;
                    if (cachedCamera.isActiveAndEnabled)
                    {
                        return cachedCamera;
                    }
                }
            }
            catch
            {
            }

            cachedCamera = Camera.main;
            if (cachedCamera != null && cachedCamera.isActiveAndEnabled)
            {
                return cachedCamera;
            }

            var cameras = Camera.allCameras;
            for (int i = 0; i < cameras.Length; i++)
            {
                if (cameras[i] != null && cameras[i].isActiveAndEnabled)
                {
                    cachedCamera = cameras[i];
                    return cachedCamera;
                }
            }

            return cachedCamera;
        }
    }
}
