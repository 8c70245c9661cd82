/*
 * Keeps a smart clamp's enabled flag, wall and roof surface kinds and positions, connection flags,
 * facing, drag-influence mode and wall-only-movement flag, and mirrors them to and from a
 * SmartClampController. The state leaves through GetValue as a pipe-joined string of up to fifteen
 * fields. It comes back through SetValue, which parses it with TryParseValue and then either
 * restores the controller through RestoreCurrentState or disconnects the wall. Scene product ids
 * and surface ids of the linked surfaces are held as pending links, so ResolvePendingSurfaceLinks
 * can retry the restore later for every instance in the scene. Awake also creates or configures
 * the sibling facing, drag-influence and wall-only-movement options, which write back through this
 * class's properties.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
    using System;
    using IxvoNo.Helpers;
    using UnityEngine;

    /// <summary>
    /// Product option that controls smart clamp attachment state.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClamp : ProductControllerOptionBase
    {
        /// <summary>
        /// First field of every serialized value; TryParseValue rejects any string whose first part
        /// differs from it.
        /// </summary>
        private const string ValueMarker = "SmartClamp";
        /// <summary>
        /// Each of the three suffixes is appended to this option's ID to form a companion option's
        /// fallback ID; for example, ID "clamp1" gives "clamp1-facing".
        /// </summary>
        private const string FacingOptionIdSuffix = "-facing";
        private const string DragInfluenceOptionIdSuffix = "-drag-influence";
        private const string WallOnlyMovementOptionIdSuffix = "-wall-only-movement";
        /// <summary>
        /// Returned by WallTargetLabel and RoofTargetLabel while the controller has no surface on
        /// that side.
        /// </summary>
        private const string NotLinkedLabel = "Not linked";

        /// <summary>
        /// These defaults are copied into the current state in Awake and reused by SetValue when a
        /// value fails to parse.
        /// </summary>
        public bool DefaultEnabled = true;
        public bool DefaultRoofConnected = false;
        public SmartClampFacing DefaultFacing = SmartClampFacing.Front;
        public SmartClampDragInfluenceMode DefaultDragInfluenceMode = SmartClampDragInfluenceMode.ClampOnly;
        public bool DefaultWallOnlyMovement = false;
        /// <summary>
        /// Unless this is true, ApplyToClosestSurface and ConnectRoof never ask the controller to
        /// search for a closest wall or roof, so only existing attachments are refreshed.
        /// </summary>
        public bool AutoAcquireNewTargets;
        public SmartClampController Controller;

        /// <summary>
        /// Cached state that GetValue serializes; ApplyToClosestSurface and
        /// SyncCurrentStateFromController refresh it from the controller whenever the controller
        /// reports an attachment.
        /// </summary>
        private bool currentEnabled;
        private SmartClampSurfaceKind currentWallKind;
        private SmartClampSurfaceKind currentRoofKind;
        /// <summary>
        /// Positions are kept in 0..1 by the clamp in TryParseValue; the roof position falls back
        /// to 0.5 when it is absent.
        /// </summary>
        private float currentWallPosition = 0f;
        private float currentRoofPosition = 0.5f;
        private bool currentWallConnected = false;
        /// <summary>
        /// Records that a roof link is wanted. Controller reports can only clear it, never set it;
        /// ConnectRoof and AttachRoofTarget set it.
        /// </summary>
        private bool currentRoofConnected = false;
        private SmartClampFacing currentFacing = SmartClampFacing.Front;
        private SmartClampDragInfluenceMode currentDragInfluenceMode = SmartClampDragInfluenceMode.ClampOnly;
        private bool currentWallOnlyMovement = false;
        /// <summary>
        /// Pending ids name the linked surfaces' scene products and surfaces, so a restore can find
        /// them again. They are captured from the controller while linked and are emptied when
        /// links are dropped or a restore fails.
        /// </summary>
        private string pendingWallSceneProductId = string.Empty;
        private string pendingRoofSceneProductId = string.Empty;
        private string pendingWallSurfaceId = string.Empty;
        private string pendingRoofSurfaceId = string.Empty;

        /// <summary>
        /// Raised after a successful attach, any unlink, DisconnectRoof, a roof auto-detach and
        /// every SetValue.
        /// </summary>
        public event System.Action TargetStateChanged;

        public bool HasWallTarget => Controller != null && Controller.WallSurface != null;

        public bool HasRoofTarget => Controller != null && Controller.RoofSurface != null;

        public string WallTargetLabel => HasWallTarget ? Controller.WallSurface.TargetDisplayName : NotLinkedLabel;

        public string RoofTargetLabel => HasRoofTarget ? Controller.RoofSurface.TargetDisplayName : NotLinkedLabel;

        /// <summary>
        /// The setter reruns ApplyToClosestSurface with new targets allowed. Enabling can therefore
        /// acquire a wall when AutoAcquireNewTargets is set, and disabling restores the controller
        /// with no targets.
        /// </summary>
        public bool ValueBool
        {
            get => currentEnabled;
            set
            {
                currentEnabled = value;
                ApplyToClosestSurface(true);
            }
        }

        /// <summary>
        /// Pushes the facing to the controller, refreshes the facing companion and reapplies
        /// without acquiring new targets. The companion's Configure only sets its fields, so this
        /// does not loop back into this setter.
        /// </summary>
        public SmartClampFacing Facing
        {
            get => currentFacing;
            set
            {
                currentFacing = value;
                if (Controller != null)
                {
                    Controller.SetFacing(currentFacing);
                }

                SynchronizeFacingOption();
                ApplyToClosestSurface(false);
            }
        }

        /// <summary>
        /// Unlike Facing, this setter does not reapply the attachment; it only updates the
        /// controller and the drag-influence companion.
        /// </summary>
        public SmartClampDragInfluenceMode DragInfluenceMode
        {
            get => currentDragInfluenceMode;
            set
            {
                currentDragInfluenceMode = value;
                if (Controller != null)
                {
                    Controller.SetDragInfluenceMode(currentDragInfluenceMode);
                }

                SynchronizeDragInfluenceOption();
            }
        }

        public bool WallOnlyMovement
        {
            get => currentWallOnlyMovement;
            set
            {
                currentWallOnlyMovement = value;
                if (Controller != null)
                {
                    Controller.SetWallOnlyMovement(currentWallOnlyMovement);
                }

                SynchronizeWallOnlyMovementOption();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The controller may be assigned in the inspector; otherwise it is looked up on the
            // same GameObject, and every later call checks for null.
            if (Controller == null)
            {
                Controller = GetComponent<SmartClampController>();
            }

            currentEnabled = DefaultEnabled;
            currentRoofConnected = DefaultRoofConnected;
            // The wall counts as unconnected until a value is set or a target is attached,
            // whatever the defaults say.
            currentWallConnected = false;
            currentFacing = DefaultFacing;
            currentDragInfluenceMode = DefaultDragInfluenceMode;
            currentWallOnlyMovement = DefaultWallOnlyMovement;

            if (Controller != null)
            {
                // Removing the handler before adding it keeps at most one subscription, even if
                // Awake runs again.
                Controller.RoofAttachmentAutoDetached -= HandleControllerRoofAttachmentAutoDetached;
                Controller.RoofAttachmentAutoDetached += HandleControllerRoofAttachmentAutoDetached;
                Controller.SetFacing(currentFacing);
                Controller.SetDragInfluenceMode(currentDragInfluenceMode);
                Controller.SetWallOnlyMovement(currentWallOnlyMovement);
            }

            // Companions are ensured after the current values are set, so they are configured with
            // those values.
            EnsureFacingOption();
            EnsureDragInfluenceOption();
            EnsureWallOnlyMovementOption();
        }

        /// <summary>
        /// Unsubscribes so the controller does not keep calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (Controller != null)
            {
                Controller.RoofAttachmentAutoDetached -= HandleControllerRoofAttachmentAutoDetached;
            }
        }

        /// <summary>
        /// The controller dropped its roof on its own, so the roof intent and roof ids are
        /// forgotten before resyncing and notifying listeners.
        /// </summary>
        private void HandleControllerRoofAttachmentAutoDetached()
        {
            currentRoofConnected = false;
            pendingRoofSceneProductId = string.Empty;
            pendingRoofSurfaceId = string.Empty;
            SyncCurrentStateFromController();
            RaiseTargetStateChanged();
        }

        /// <summary>
        /// Returns true when any controller call reports a change. It returns false when there is
        /// no controller or the option is disabled.
        /// </summary>
        public bool ApplyToClosestSurface(bool allowNewTarget)
        {
            if (Controller == null)
            {
                return false;
            }

            if (!currentEnabled)
            {
                // When disabled, the controller is restored with enabled false and null surface
                // ids. The method returns false even if that restore changed something.
                Controller.RestoreState(false, currentWallKind, currentRoofKind, currentWallPosition, currentRoofPosition, currentRoofConnected, currentFacing, null, null, null, null, currentDragInfluenceMode, currentWallOnlyMovement);
                return false;
            }

            // New targets are acquired only when both the caller and AutoAcquireNewTargets allow
            // it.
            bool canAcquireTargetsThisUpdate = allowNewTarget && AutoAcquireNewTargets;
            bool changed = Controller.ApplyToClosestWall(canAcquireTargetsThisUpdate);
            // A closest roof is searched for only when a roof link is wanted and acquisition is
            // allowed this time.
            if (currentRoofConnected && canAcquireTargetsThisUpdate)
            {
                changed |= Controller.TryConnectClosestRoof(canAcquireTargetsThisUpdate);
            }

            // With both surfaces linked, the current attachment is recomputed.
            if (Controller.WallSurface != null && Controller.RoofSurface != null)
            {
                changed |= Controller.RefreshCurrentAttachment();
            }

            // A successful TryGetState means a wall attachment exists. The roof flag is AND-ed, so
            // a wanted roof that the controller reports as unconnected becomes false, while an
            // unwanted roof stays false.
            if (Controller.TryGetState(out currentWallKind, out currentRoofKind, out currentWallPosition, out currentRoofPosition, out bool roofConnected))
            {
                currentWallConnected = true;
                currentRoofConnected &= roofConnected;
                // Only the drag mode is copied here; facing and wall-only movement keep their
                // cached values.
                currentDragInfluenceMode = Controller.DragInfluenceMode;
            }
            else
            {
                currentWallConnected = false;
                currentRoofConnected = false;
                // No wall attachment means every link and pending id is dropped.
                ClearPendingTargets();
            }

            CaptureCurrentSurfaceSceneProductIds();

            return changed;
        }

        /// <summary>
        /// Sets the roof intent even if no roof is found. No event is raised, and ids are captured
        /// on the next apply or sync.
        /// </summary>
        public void ConnectRoof()
        {
            currentRoofConnected = true;
            if (Controller != null && AutoAcquireNewTargets)
            {
                Controller.TryConnectClosestRoof(true);
            }
        }

        public void DisconnectRoof()
        {
            currentRoofConnected = false;
            if (Controller != null)
            {
                Controller.DisconnectRoof();
            }

            pendingRoofSceneProductId = string.Empty;
            pendingRoofSurfaceId = string.Empty;
            RaiseTargetStateChanged();
        }

        /// <summary>
        /// Marks the option enabled before trying the attach. State is resynced and listeners
        /// notified only when the controller accepts the surface.
        /// </summary>
        public bool AttachWallTarget(SmartClampSurfaceMetadata surface, Vector3 worldHitPoint)
        {
            if (Controller == null)
            {
                return false;
            }

            currentEnabled = true;
            bool attached = Controller.AttachToWallSurface(surface, worldHitPoint);
            if (attached)
            {
                SyncCurrentStateFromController();
                RaiseTargetStateChanged();
            }

            return attached;
        }

        public bool AttachRoofTarget(SmartClampSurfaceMetadata surface, Vector3 worldHitPoint)
        {
            if (Controller == null)
            {
                return false;
            }

            currentEnabled = true;
            bool attached = Controller.AttachRoofToClamp(surface, worldHitPoint);
            if (attached)
            {
                // The roof intent is set before the sync, because the sync can only clear it
                // through the AND with the controller's report.
                currentRoofConnected = true;
                SyncCurrentStateFromController();
                RaiseTargetStateChanged();
            }

            return attached;
        }

        /// <summary>
        /// Unlinking the wall also drops the roof, clears all four ids and disconnects the wall
        /// without resyncing.
        /// </summary>
        public void UnlinkWallTarget()
        {
            currentWallConnected = false;
            currentRoofConnected = false;
            pendingWallSceneProductId = string.Empty;
            pendingRoofSceneProductId = string.Empty;
            pendingWallSurfaceId = string.Empty;
            pendingRoofSurfaceId = string.Empty;
            if (Controller != null)
            {
                Controller.DisconnectWall();
            }

            RaiseTargetStateChanged();
        }

        public void UnlinkRoofTarget()
        {
            currentRoofConnected = false;
            pendingRoofSceneProductId = string.Empty;
            pendingRoofSurfaceId = string.Empty;
            if (Controller != null)
            {
                Controller.DisconnectRoof();
            }

            // Unlike UnlinkWallTarget, this resyncs so the wall state and ids reflect the
            // controller after the roof is removed.
            SyncCurrentStateFromController();
            RaiseTargetStateChanged();
        }

        /// <summary>
        /// Resyncs first so the string reflects the controller's live state.
        /// </summary>
        protected override string GetValue()
        {
            SyncCurrentStateFromController();
            // Field order is fixed by TryParseValue's indices: 0 marker, 1 enabled, 2 wall kind, 3
            // roof kind, 4 wall position, 5 roof connected, 6 facing, 7 and 8 scene product ids, 9
            // wall connected, 10 roof position, 11 and 12 surface ids, 13 drag mode, 14 wall-only
            // movement.
            string[] parts = new string[]
            {
                ValueMarker,
                Serializator.BoolToString(currentEnabled),
                currentWallKind.ToString(),
                currentRoofKind.ToString(),
                Serializator.FloatToString(currentWallPosition),
                Serializator.BoolToString(currentRoofConnected),
                currentFacing.ToString(),
                pendingWallSceneProductId ?? string.Empty,
                pendingRoofSceneProductId ?? string.Empty,
                Serializator.BoolToString(currentWallConnected),
                Serializator.FloatToString(currentRoofPosition),
                pendingWallSurfaceId ?? string.Empty,
                pendingRoofSurfaceId ?? string.Empty,
                currentDragInfluenceMode.ToString(),
                Serializator.BoolToString(currentWallOnlyMovement)
            };

            return string.Join("|", parts);
        }

        /// <summary>
        /// On a parse failure every field returns to its default, the surface kinds become EGF and
        /// all ids are cleared.
        /// </summary>
        protected override void SetValue(string newValue)
        {
            bool parsed = TryParseValue(newValue);
            if (!parsed)
            {
                currentEnabled = DefaultEnabled;
                currentWallKind = SmartClampSurfaceKind.EGF;
                currentRoofKind = SmartClampSurfaceKind.EGF;
                currentWallPosition = 0f;
                currentRoofPosition = 0.5f;
                currentWallConnected = false;
                currentRoofConnected = DefaultRoofConnected;
                currentFacing = DefaultFacing;
                currentDragInfluenceMode = DefaultDragInfluenceMode;
                currentWallOnlyMovement = DefaultWallOnlyMovement;
                pendingWallSceneProductId = string.Empty;
                pendingRoofSceneProductId = string.Empty;
                pendingWallSurfaceId = string.Empty;
                pendingRoofSurfaceId = string.Empty;
            }

            // The controller is restored only from a parsed value with a connected wall. Otherwise
            // the wall is disconnected, which also covers a parsed value whose wall is not
            // connected.
            if (parsed && currentWallConnected)
            {
                RestoreCurrentState();
            }
            else if (Controller != null)
            {
                Controller.DisconnectWall();
            }

            // Companions are resynced and listeners notified whatever the parse outcome.
            SynchronizeFacingOption();
            SynchronizeDragInfluenceOption();
            SynchronizeWallOnlyMovementOption();
            RaiseTargetStateChanged();
        }

        /// <summary>
        /// Fields 1 to 5 are required. Any failure there returns false before a field is assigned,
        /// so the current state is untouched.
        /// </summary>
        private bool TryParseValue(string serializedValue)
        {
            if (string.IsNullOrEmpty(serializedValue))
            {
                return false;
            }

            string[] parts = serializedValue.Split('|');
            // Between 6 and 15 parts are accepted; fields from index 6 on are optional and take
            // fallbacks when missing.
            if (parts.Length < 6 || parts.Length > 15 || parts[0] != ValueMarker)
            {
                return false;
            }

            if (!Serializator.TryStringToBool(parts[1], out bool enabled))
            {
                return false;
            }

            // Enum names are matched case-insensitively.
            if (!Enum.TryParse(parts[2], true, out SmartClampSurfaceKind wallKind))
            {
                return false;
            }

            if (!Enum.TryParse(parts[3], true, out SmartClampSurfaceKind roofKind))
            {
                return false;
            }

            if (!Serializator.TryStringToFloat(parts[4], out float wallPosition))
            {
                return false;
            }

            if (!Serializator.TryStringToBool(parts[5], out bool roofConnected))
            {
                return false;
            }

            currentEnabled = enabled;
            currentWallKind = wallKind;
            currentRoofKind = roofKind;
            // The wall position is clamped; for example, 1.4 becomes 1 and -0.2 becomes 0.
            currentWallPosition = Mathf.Clamp01(wallPosition);
            // The roof position is read from index 10 only when it exists and parses; otherwise it
            // is 0.5.
            currentRoofPosition = parts.Length >= 11 && Serializator.TryStringToFloat(parts[10], out float roofPosition) ? Mathf.Clamp01(roofPosition) : 0.5f;
            currentRoofConnected = roofConnected;
            currentFacing = parts.Length >= 7 && Enum.TryParse(parts[6], true, out SmartClampFacing parsedFacing) ? parsedFacing : DefaultFacing;
            pendingWallSceneProductId = parts.Length >= 8 ? parts[7] : string.Empty;
            pendingRoofSceneProductId = parts.Length >= 9 ? parts[8] : string.Empty;
            // With ten or more parts, index 9 decides, and an unparsable value gives false. With
            // fewer parts, the wall counts as connected when enabled, unless eight or nine parts
            // carry an empty wall scene id. For example, six parts with enabled true give true.
            currentWallConnected = parts.Length >= 10
                ? Serializator.TryStringToBool(parts[9], out bool wallConnected) && wallConnected
                : currentEnabled && !(parts.Length >= 8 && string.IsNullOrEmpty(pendingWallSceneProductId));
            pendingWallSurfaceId = parts.Length >= 12 ? parts[11] : string.Empty;
            pendingRoofSurfaceId = parts.Length >= 13 ? parts[12] : string.Empty;
            // A missing or unparsable drag mode falls back to ClampOnly, not to
            // DefaultDragInfluenceMode.
            currentDragInfluenceMode = parts.Length >= 14 && Enum.TryParse(parts[13], true, out SmartClampDragInfluenceMode parsedDragInfluenceMode)
                ? parsedDragInfluenceMode
                : SmartClampDragInfluenceMode.ClampOnly;
            currentWallOnlyMovement = parts.Length >= 15 && Serializator.TryStringToBool(parts[14], out bool wallOnlyMovement)
                ? wallOnlyMovement
                : DefaultWallOnlyMovement;

            return true;
        }

        /// <summary>
        /// Returns false when disabled, when there is no controller, or when there is neither a
        /// wall scene id nor a wanted roof with a roof scene id.
        /// </summary>
        internal bool TryResolvePendingSurfaceLinks()
        {
            if (!currentEnabled || Controller == null || (string.IsNullOrEmpty(pendingWallSceneProductId) && (!currentRoofConnected || string.IsNullOrEmpty(pendingRoofSceneProductId))))
            {
                return false;
            }

            return RestoreCurrentState();
        }

        /// <summary>
        /// Each instance found by FindObjectsOfType decides for itself whether it has links to
        /// resolve; the null check skips destroyed components.
        /// </summary>
        public static void ResolvePendingSurfaceLinks()
        {
            ProductControllerOptionSmartClamp[] options = FindObjectsOfType<ProductControllerOptionSmartClamp>();
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i] != null)
                {
                    options[i].TryResolvePendingSurfaceLinks();
                }
            }
        }

        private bool RestoreCurrentState()
        {
            if (Controller == null)
            {
                return false;
            }

            // A disabled option or an unconnected wall means the wall is disconnected instead of
            // restored.
            if (!currentEnabled || !currentWallConnected)
            {
                Controller.DisconnectWall();
                return false;
            }

            // The pending ids are passed so the controller can locate the surfaces to reattach.
            bool restored = Controller.RestoreState(
                currentEnabled,
                currentWallKind,
                currentRoofKind,
                currentWallPosition,
                currentRoofPosition,
                currentRoofConnected,
                currentFacing,
                pendingWallSceneProductId,
                pendingRoofSceneProductId,
                pendingWallSurfaceId,
                pendingRoofSurfaceId,
                currentDragInfluenceMode,
                currentWallOnlyMovement);

            if (restored)
            {
                // After a successful restore, the controller's values are pulled back into the
                // cache.
                SyncCurrentStateFromController();
                return restored;
            }

            // A failed restore drops all links and ids, so a later ResolvePendingSurfaceLinks has
            // nothing left to retry for this option.
            currentWallConnected = false;
            currentRoofConnected = false;
            ClearPendingTargets();

            return restored;
        }

        /// <summary>
        /// Unlike ApplyToClosestSurface, this also copies facing and wall-only movement from the
        /// controller. It refreshes the facing companion only when the facing actually changed.
        /// </summary>
        private void SyncCurrentStateFromController()
        {
            if (Controller == null)
            {
                currentWallConnected = false;
                currentRoofConnected = false;
                ClearPendingTargets();
                return;
            }

            if (Controller.TryGetState(out currentWallKind, out currentRoofKind, out currentWallPosition, out currentRoofPosition, out bool roofConnected))
            {
                currentWallConnected = true;
                currentRoofConnected &= roofConnected;
                SmartClampFacing previousFacing = currentFacing;
                currentFacing = Controller.Facing;
                currentDragInfluenceMode = Controller.DragInfluenceMode;
                currentWallOnlyMovement = Controller.WallOnlyMovement;
                if (currentFacing != previousFacing)
                {
                    SynchronizeFacingOption();
                }

                CaptureCurrentSurfaceSceneProductIds();
                return;
            }

            currentWallConnected = false;
            currentRoofConnected = false;
            ClearPendingTargets();
        }

        /// <summary>
        /// Ids are overwritten only with values the controller reports, so a pending wall id
        /// survives while the controller reports none.
        /// </summary>
        private void CaptureCurrentSurfaceSceneProductIds()
        {
            if (Controller == null)
            {
                return;
            }

            string wallSceneProductId = Controller.WallSurfaceSceneProductId;
            if (!string.IsNullOrEmpty(wallSceneProductId))
            {
                pendingWallSceneProductId = wallSceneProductId;
            }

            if (Controller.WallSurface != null)
            {
                pendingWallSurfaceId = Controller.WallSurface.SurfaceId;
            }

            string roofSceneProductId = Controller.RoofSurfaceSceneProductId;
            if (!string.IsNullOrEmpty(roofSceneProductId))
            {
                pendingRoofSceneProductId = roofSceneProductId;
            }
            else if (!currentRoofConnected)
            {
                pendingRoofSceneProductId = string.Empty;
                pendingRoofSurfaceId = string.Empty;
            }

            if (Controller.RoofSurface != null)
            {
                pendingRoofSurfaceId = Controller.RoofSurface.SurfaceId;
            }
        }

        private void RaiseTargetStateChanged()
        {
            TargetStateChanged?.Invoke();
        }

        private void ClearPendingTargets()
        {
            pendingWallSceneProductId = string.Empty;
            pendingRoofSceneProductId = string.Empty;
            pendingWallSurfaceId = string.Empty;
            pendingRoofSurfaceId = string.Empty;
        }

        /// <summary>
        /// A newly added companion gets forceFallbackId true, so its ID becomes this ID plus the
        /// suffix. The ProductController's options cache is invalidated only in that case.
        /// </summary>
        private void EnsureFacingOption()
        {
            ProductControllerOptionSmartClampFacing facingOption = GetComponent<ProductControllerOptionSmartClampFacing>();
            bool createdNewOption = false;

            if (facingOption == null)
            {
                facingOption = gameObject.AddComponent<ProductControllerOptionSmartClampFacing>();
                createdNewOption = true;
            }

            ConfigureFacingOption(facingOption, createdNewOption);

            if (createdNewOption)
            {
                ProductController productController = GetComponent<ProductController>();
                if (productController != null)
                {
                    productController.InvalidateOptionsCache();
                }
            }
        }

        private void SynchronizeFacingOption()
        {
            ProductControllerOptionSmartClampFacing facingOption = GetComponent<ProductControllerOptionSmartClampFacing>();
            if (facingOption != null)
            {
                ConfigureFacingOption(facingOption, false);
            }
        }

        private void ConfigureFacingOption(ProductControllerOptionSmartClampFacing facingOption, bool forceFallbackId)
        {
            // When this option has no ID, the fallback is null, and Configure then leaves the
            // companion's ID as it is.
            string fallbackId = string.IsNullOrEmpty(ID) ? null : ID + FacingOptionIdSuffix;
            facingOption.Configure(Controller, this, currentFacing, fallbackId, forceFallbackId);
        }

        /// <summary>
        /// Same pattern as EnsureFacingOption, applied to the drag-influence companion.
        /// </summary>
        private void EnsureDragInfluenceOption()
        {
            ProductControllerOptionSmartClampDragInfluence dragInfluenceOption = GetComponent<ProductControllerOptionSmartClampDragInfluence>();
            bool createdNewOption = false;

            if (dragInfluenceOption == null)
            {
                dragInfluenceOption = gameObject.AddComponent<ProductControllerOptionSmartClampDragInfluence>();
                createdNewOption = true;
            }

            ConfigureDragInfluenceOption(dragInfluenceOption, createdNewOption);

            if (createdNewOption)
            {
                ProductController productController = GetComponent<ProductController>();
                if (productController != null)
                {
                    productController.InvalidateOptionsCache();
                }
            }
        }

        private void SynchronizeDragInfluenceOption()
        {
            ProductControllerOptionSmartClampDragInfluence dragInfluenceOption = GetComponent<ProductControllerOptionSmartClampDragInfluence>();
            if (dragInfluenceOption != null)
            {
                ConfigureDragInfluenceOption(dragInfluenceOption, false);
            }
        }

        private void ConfigureDragInfluenceOption(ProductControllerOptionSmartClampDragInfluence dragInfluenceOption, bool forceFallbackId)
        {
            string fallbackId = string.IsNullOrEmpty(ID) ? null : ID + DragInfluenceOptionIdSuffix;
            dragInfluenceOption.Configure(Controller, this, currentDragInfluenceMode, fallbackId, forceFallbackId);
        }

        /// <summary>
        /// Same pattern as EnsureFacingOption, applied to the wall-only-movement companion.
        /// </summary>
        private void EnsureWallOnlyMovementOption()
        {
            ProductControllerOptionSmartClampWallOnlyMovement wallOnlyOption = GetComponent<ProductControllerOptionSmartClampWallOnlyMovement>();
            bool createdNewOption = false;

            if (wallOnlyOption == null)
            {
                wallOnlyOption = gameObject.AddComponent<ProductControllerOptionSmartClampWallOnlyMovement>();
                createdNewOption = true;
            }

            ConfigureWallOnlyMovementOption(wallOnlyOption, createdNewOption);

            if (createdNewOption)
            {
                ProductController productController = GetComponent<ProductController>();
                if (productController != null)
                {
                    productController.InvalidateOptionsCache();
                }
            }
        }

        private void SynchronizeWallOnlyMovementOption()
        {
            ProductControllerOptionSmartClampWallOnlyMovement wallOnlyOption = GetComponent<ProductControllerOptionSmartClampWallOnlyMovement>();
            if (wallOnlyOption != null)
            {
                ConfigureWallOnlyMovementOption(wallOnlyOption, false);
            }
        }

        private void ConfigureWallOnlyMovementOption(ProductControllerOptionSmartClampWallOnlyMovement wallOnlyOption, bool forceFallbackId)
        {
            string fallbackId = string.IsNullOrEmpty(ID) ? null : ID + WallOnlyMovementOptionIdSuffix;
            wallOnlyOption.Configure(Controller, this, currentWallOnlyMovement, fallbackId, forceFallbackId);
        }
    }
}
