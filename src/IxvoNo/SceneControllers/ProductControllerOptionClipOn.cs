/*
 * Snaps this object onto a clip-on target and keeps it there. A placement comes either from
 * projecting ClipPoint onto a target or from evaluating the attached target at a stored normalized
 * position. ApplyPathResult then records the target, turns the object so ClipFace looks along the
 * flattened outward normal plus a manual yaw, pushes the point out by a clearance widened by how
 * far the visible geometry reaches behind ClipPoint, and moves the object horizontally only.
 * attachedTarget, currentClipPosition and lastWorldNormal carry state between these calls. In
 * stuck mode the component is registered with ClipOnController as a follower of its target, and
 * ApplyStuckTargetTransform applies a target's motion delta and re-snaps; a serialized target id
 * waits in pendingTargetSceneProductId until TryResolvePendingStuckLink uses it.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionClipOn : ProductControllerOptionBase
    {
        /// <summary>
        /// Base gap added to the visual back overhang to form the clearance passed to
        /// TryResolveClearance; ClipOnMaxCorrection below is passed as that call's correction
        /// limit.
        /// </summary>
        private const float ClipOnClearance = 0.0015f;
        private const float ClipOnMaxCorrection = 0.025f;
        /// <summary>
        /// First field of the serialized value; TryParseValue rejects any string whose first field
        /// differs, which sends SetValue back to the defaults.
        /// </summary>
        private const string ValueMarker = "ClipOn";

        public LocalizationKeyKeeper NameKey;
        public LocalizationKeyKeeper AutoFaceNameKey;
        public LocalizationKeyKeeper PositionNameKey;
        public bool StuckAvailable = false;
        public LocalizationKeyKeeper StuckNameKey;
        public bool DefaultStuck = true;
        public bool DefaultEnabled = true;
        public bool DefaultAutoFace = true;
        public float DefaultClipPosition;
        public float DefaultManualYawOffset = 0;
        /// <summary>
        /// Compared against the squared projection distance, so the current target is kept while
        /// sqrDistance is at most 0.45 * 0.45 = 0.2025.
        /// </summary>
        public float MaxAttachDistance = 0.45f;
        /// <summary>
        /// When true, projection and evaluation use the target's footprint-clamped variants, which
        /// receive TryGetVisualFootprintExtents as a callback, and the clamped position overwrites
        /// currentClipPosition.
        /// </summary>
        public bool ClampToTargetWidth = false;

        public Transform ClipPoint;
        public Transform ClipFace;
        public Func<ProductControllerClipOnTarget, bool> TargetFilter = null;

        private bool currentEnabled;
        private bool currentAutoFace;
        private bool currentStuck;
        private float currentClipPosition;
        private float currentManualYawOffset;
        /// <summary>
        /// Flattened unit normal from the latest ApplyPathResult, after the target's outward
        /// direction and the clearance correction; RecordManualRotationFromCurrentFace measures yaw
        /// against it.
        /// </summary>
        private Vector3 lastWorldNormal = Vector3.forward;
        private ProductControllerClipOnTarget attachedTarget;
        /// <summary>
        /// Scene product id read from the seventh serialized field while stuck;
        /// TryResolvePendingStuckLink prefers a target on that product, and the id is cleared as
        /// soon as a target is attached or stuck is turned off.
        /// </summary>
        private string pendingTargetSceneProductId;
        /// <summary>
        /// Horizontal hull of visible mesh points in this transform's local space with y = 0, built
        /// on first use; cachedClipRootLocalPoint is ClipPoint in the same flattened space, and
        /// both hull users subtract it so offsets are measured from ClipPoint.
        /// </summary>
        private Vector3[] cachedVisualRootLocalPoints;
        private Vector3 cachedClipRootLocalPoint;

        public bool ValueBool
        {
            get => currentEnabled;
            set
            {
                currentEnabled = value;
                // Turning off detaches from the target and drops any stuck registration; turning
                // on passes true, so a closest target may be searched for when the current one is
                // out of range.
                if (!currentEnabled)
                {
                    ClearAttachedTarget();
                    return;
                }

                ApplyToClosestTarget(value);
            }
        }

        public bool AutoFaceWall
        {
            get => currentAutoFace;
            set
            {
                // Re-applies only to the current target (false), so toggling auto-face never picks
                // a new one; with no target, or one beyond MaxAttachDistance, nothing moves.
                currentAutoFace = value;
                ApplyToClosestTarget(false);
            }
        }

        public float ClipPositionNormalized
        {
            get => currentClipPosition;
            set
            {
                // The clamped value is evaluated on the attached target directly, attaching the
                // closest target first when none is attached.
                currentClipPosition = Mathf.Clamp01(value);
                ApplyAtCurrentPosition();
            }
        }

        public float ClipPositionPercent
        {
            get => currentClipPosition * 100f;
            // Percent form used by the slider, e.g. 50 becomes 0.5; values outside 0..100 are
            // clamped through ClipPositionNormalized.
            set => ClipPositionNormalized = value / 100f;
        }

        public float ManualYawOffset
        {
            get => currentManualYawOffset;
            // Only stored; the offset takes effect the next time ApplyPathResult runs with
            // auto-face on.
            set => currentManualYawOffset = value;
        }

        /// <summary>
        /// When true, the prop is "stuck" to its clip-on target - it follows
        /// the target's rigid-body motion.
        /// </summary>
        public bool Stuck
        {
            // Reads false whenever StuckAvailable is false, whatever currentStuck holds; GetValue
            // serializes this result.
            get => StuckAvailable && currentStuck;
            set
            {
                // Without stuck support the flag is forced off and any pending id and follower
                // registration are dropped, ignoring the assigned value.
                if (!StuckAvailable)
                {
                    currentStuck = false;
                    pendingTargetSceneProductId = string.Empty;
                    UnregisterStuckFollower();
                    return;
                }

                if (currentStuck == value)
                {
                    // Re-assigning true still re-registers and retries the pending link, so the
                    // assignment can refresh a link that had no target yet.
                    if (currentStuck)
                    {
                        RegisterStuckFollowerIfNeeded();
                        TryResolvePendingStuckLink();
                    }

                    return;
                }

                currentStuck = value;

                if (currentStuck)
                {
                    RegisterStuckFollowerIfNeeded();
                    TryResolvePendingStuckLink();
                }
                else
                {
                    pendingTargetSceneProductId = string.Empty;
                    UnregisterStuckFollower();
                }
            }
        }

        public ProductControllerClipOnTarget AttachedTarget => attachedTarget;

        protected override void Awake()
        {
            base.Awake();

            // Runtime state starts from the inspector defaults; stuck only counts when
            // StuckAvailable, and the position is clamped to 0..1 as every setter does.
            currentEnabled = DefaultEnabled;
            currentAutoFace = DefaultAutoFace;
            currentStuck = StuckAvailable && DefaultStuck;
            currentClipPosition = Mathf.Clamp01(DefaultClipPosition);
            currentManualYawOffset = DefaultManualYawOffset;
            pendingTargetSceneProductId = string.Empty;

            // An empty inspector key falls back to the key "Stuck".
            if (string.IsNullOrEmpty(StuckNameKey.GetLocalizationKey()))
            {
                StuckNameKey = new LocalizationKeyKeeper("Stuck");
            }

            // ClipPoint defaults to this transform and ClipFace to ClipPoint, so unset references
            // make the root itself the clip and facing reference.
            if (ClipPoint == null)
            {
                ClipPoint = transform;
            }

            if (ClipFace == null)
            {
                ClipFace = ClipPoint;
            }
        }

        /// <summary>
        /// Places the object on a target and reports whether a placement was applied. The current
        /// target is kept while its projection of ClipPoint lies within MaxAttachDistance;
        /// otherwise only allowNewTarget lets ClipOnController.TryFindClosest choose one, and a
        /// failed search detaches. With allowNewTarget false and the current target out of range,
        /// the target stays attached, nothing moves and false is returned.
        /// </summary>
        public bool ApplyToClosestTarget(bool allowNewTarget)
        {
            if (!currentEnabled || ClipPoint == null)
            {
                ClearAttachedTarget();
                return false;
            }

            if (attachedTarget != null &&
                TryProjectOnTarget(attachedTarget, out var result) &&
                result.sqrDistance <= MaxAttachDistance * MaxAttachDistance)
            {
                ApplyPathResult(result);
                return true;
            }

            if (!allowNewTarget)
            {
                return false;
            }

            if (!ClipOnController.TryFindClosest(this, true, out result))
            {
                ClearAttachedTarget();
                return false;
            }

            ApplyPathResult(result);
            return true;
        }

        /// <summary>
        /// Stores the yaw of ClipFace relative to the last normal so later auto-facing keeps the
        /// current turn. Mathf.DeltaAngle wraps into -180..180: a normal at yaw 170 and a face at
        /// -170 give 20, not -340. Skipped when auto-face is off.
        /// </summary>
        public void RecordManualRotationFromCurrentFace()
        {
            if (!currentAutoFace || ClipFace == null || lastWorldNormal.sqrMagnitude < 0.000001f)
            {
                return;
            }

            currentManualYawOffset = Mathf.DeltaAngle(YawFromDirection(lastWorldNormal), YawFromDirection(ClipFace.forward));
        }

        public SliderControl.SliderControlModes PositionSliderMode => SliderControl.SliderControlModes.Percents;

        /// <summary>
        /// Writes seven pipe-separated fields: marker, enabled, auto-face, position, yaw, stuck and
        /// target id; stuck goes through the Stuck getter and the id is empty unless stuck.
        /// </summary>
        protected override string GetValue()
        {
            return string.Join("|", new[]
            {
                ValueMarker,
                Serializator.BoolToString(currentEnabled),
                Serializator.BoolToString(currentAutoFace),
                Serializator.FloatToString(currentClipPosition),
                Serializator.FloatToString(currentManualYawOffset),
                Serializator.BoolToString(Stuck),
                GetSerializedAttachedTargetSceneProductId()
            });
        }

        protected override void SetValue(string newValue)
        {
            // A failed parse may already have assigned some fields, so everything is reset to the
            // defaults here; either way the result is re-applied only to the current target, never
            // a new one.
            if (!TryParseValue(newValue))
            {
                currentEnabled = DefaultEnabled;
                currentAutoFace = DefaultAutoFace;
                currentStuck = StuckAvailable && DefaultStuck;
                currentClipPosition = Mathf.Clamp01(DefaultClipPosition);
                currentManualYawOffset = DefaultManualYawOffset;
                pendingTargetSceneProductId = string.Empty;
            }

            ApplyToClosestTarget(false);
        }

        private bool TryParseValue(string serializedValue)
        {
            if (string.IsNullOrEmpty(serializedValue))
            {
                return false;
            }

            var split = serializedValue.Split('|');
            // Five fields carry no stuck flag and six carry no target id; the missing parts fall
            // back to the stuck default and an empty id.
            if ((split.Length != 5 && split.Length != 6 && split.Length != 7) || split[0] != ValueMarker)
            {
                return false;
            }

            if (!Serializator.TryStringToBool(split[1], out var enabled) ||
                !Serializator.TryStringToBool(split[2], out var autoFace) ||
                !Serializator.TryStringToFloat(split[3], out var clipPosition) ||
                !Serializator.TryStringToFloat(split[4], out var manualYawOffset))
            {
                return false;
            }

            currentEnabled = enabled;
            currentAutoFace = autoFace;
            currentClipPosition = Mathf.Clamp01(clipPosition);
            currentManualYawOffset = manualYawOffset;
            // Set before the optional fields so a five-field value uses the stuck default, and any
            // earlier pending id is dropped.
            currentStuck = StuckAvailable && DefaultStuck;
            pendingTargetSceneProductId = string.Empty;

            if (split.Length >= 6)
            {
                if (!Serializator.TryStringToBool(split[5], out var stuck))
                {
                    return false;
                }

                currentStuck = StuckAvailable && stuck;
            }

            // The id is kept only when stuck is in effect after the sixth field; otherwise it is
            // ignored.
            if (split.Length >= 7 && StuckAvailable && currentStuck)
            {
                pendingTargetSceneProductId = split[6];
            }

            return true;
        }

        /// <summary>
        /// Evaluates the attached target at the stored normalized position and ClipPoint's height
        /// instead of projecting. With no target, the closest one is attached first but its own
        /// result is not applied; an evaluation failure detaches. Under ClampToTargetWidth the
        /// clamped position replaces currentClipPosition, otherwise the stored value is kept.
        /// </summary>
        private bool ApplyAtCurrentPosition()
        {
            if (!currentEnabled)
            {
                ClearAttachedTarget();
                return false;
            }

            if (attachedTarget == null)
            {
                if (!ClipOnController.TryFindClosest(this, true, out var foundResult))
                {
                    return false;
                }

                SetAttachedTarget(foundResult.target);
            }

            var evaluateSuccess = ClampToTargetWidth
                ? attachedTarget.TryEvaluateClampedToFootprint(
                    currentClipPosition,
                    ClipPoint.position.y,
                    TryGetVisualFootprintExtents,
                    out var result)
                : attachedTarget.TryEvaluate(currentClipPosition, ClipPoint.position.y, out result);

            if (!evaluateSuccess)
            {
                ClearAttachedTarget();
                return false;
            }

            ApplyPathResult(result, ClampToTargetWidth);
            return true;
        }

        /// <summary>
        /// Applies one placement in a fixed order: attach the target, optionally store its
        /// position, choose the normal, rotate, compute clearance, then translate. Rotation must
        /// come before the overhang, which reads this transform's rotation, and before the final
        /// offset, which reads ClipPoint's rotated position.
        /// </summary>
        private void ApplyPathResult(ClipOnController.PathResult result, bool updateClipPosition = true)
        {
            if (ClipPoint == null)
            {
                return;
            }

            SetAttachedTarget(result.target);
            if (updateClipPosition)
            {
                currentClipPosition = Mathf.Clamp01(result.normalizedPosition);
            }

            var worldPosition = result.worldPosition;
            // ClipPoint keeps its current height; the object only moves horizontally.
            worldPosition.y = ClipPoint.position.y;

            var worldNormal = FlattenDirection(result.worldNormal);
            // The target's outward direction replaces the path normal when the target supplies
            // one.
            if (attachedTarget != null && attachedTarget.TryGetSurfaceOutwardDirection(worldPosition, worldNormal, out var outwardDirection))
            {
                worldNormal = outwardDirection;
            }
            lastWorldNormal = FlattenDirection(worldNormal);

            if (currentAutoFace && ClipFace != null && lastWorldNormal.sqrMagnitude > 0.000001f)
            {
                // Looks along the normal, adds the manual yaw, and undoes ClipFace's local
                // rotation so that ClipFace, rather than the root, ends up facing outward.
                var targetRotation = Quaternion.LookRotation(lastWorldNormal, Vector3.up) *
                                     Quaternion.Euler(0, currentManualYawOffset, 0) *
                                     Quaternion.Inverse(ClipFace.localRotation);
                transform.rotation = targetRotation;
            }

            var visualBackOverhang = CalculateVisualBackOverhang(lastWorldNormal);
            // Clearance is the fixed gap plus the back overhang, e.g. 0.0015 + 0.02 = 0.0215; the
            // corrected position and normal replace the current ones only when the target reports
            // success.
            if (attachedTarget != null && attachedTarget.TryResolveClearance(
                    worldPosition,
                    lastWorldNormal,
                    ClipOnClearance + visualBackOverhang,
                    ClipOnMaxCorrection,
                    out var clearedPosition,
                    out var clearedNormal))
            {
                worldPosition = clearedPosition;
                lastWorldNormal = FlattenDirection(clearedNormal);
            }

            var desiredClipPosition = worldPosition;
            // Moves the root by ClipPoint's horizontal offset to the goal, so a ClipPoint child
            // lands on the goal while the root's height stays unchanged.
            var positionOffset = desiredClipPosition - ClipPoint.position;
            positionOffset.y = 0;
            transform.position += positionOffset;
        }

        /// <summary>
        /// Follows a target's motion. Calls are ignored for any other target, or unless the
        /// component is stuck and enabled. The delta matrix moves the position and the delta
        /// rotation is pre-multiplied, then ApplyAtCurrentPosition re-snaps at the stored clip
        /// position.
        /// </summary>
        internal void ApplyStuckTargetTransform(ProductControllerClipOnTarget target, Matrix4x4 deltaMatrix, Quaternion deltaRotation)
        {
            if (target == null || attachedTarget != target || !Stuck || !currentEnabled)
            {
                return;
            }

            transform.position = deltaMatrix.MultiplyPoint3x4(transform.position);
            transform.rotation = deltaRotation * transform.rotation;
            ApplyAtCurrentPosition();
        }

        /// <summary>
        /// Tries in order: keep and re-register an existing target, attach the closest point on the
        /// product named by the pending id, then attach the closest target anywhere. If every step
        /// fails it returns false and keeps the pending id for a later try.
        /// </summary>
        internal bool TryResolvePendingStuckLink()
        {
            if (!StuckAvailable || !currentStuck || !currentEnabled || ClipPoint == null)
            {
                return false;
            }

            if (attachedTarget != null)
            {
                RegisterStuckFollowerIfNeeded();
                return true;
            }

            if (!string.IsNullOrEmpty(pendingTargetSceneProductId) &&
                ClipOnController.TryFindClosestOnSceneProduct(this, pendingTargetSceneProductId, true, out var namedTargetResult))
            {
                pendingTargetSceneProductId = string.Empty;
                ApplyPathResult(namedTargetResult);
                return true;
            }

            if (ClipOnController.TryFindClosest(this, true, out var result))
            {
                pendingTargetSceneProductId = string.Empty;
                ApplyPathResult(result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the reference only when it matches, without calling UnregisterStuckFollower.
        /// </summary>
        internal void NotifyStuckTargetUnavailable(ProductControllerClipOnTarget target)
        {
            if (attachedTarget == target)
            {
                attachedTarget = null;
            }
        }

        /// <summary>
        /// Re-setting the same target only re-registers. For a new target the follower is
        /// unregistered first, because UnregisterStuckFollower reads attachedTarget and must see
        /// the old one; attaching any target clears the pending id.
        /// </summary>
        private void SetAttachedTarget(ProductControllerClipOnTarget target)
        {
            if (attachedTarget == target)
            {
                RegisterStuckFollowerIfNeeded();
                return;
            }

            UnregisterStuckFollower();
            attachedTarget = target;
            if (attachedTarget != null)
            {
                pendingTargetSceneProductId = string.Empty;
                RegisterStuckFollowerIfNeeded();
            }
        }

        /// <summary>
        /// Unregisters before nulling for the same reason: the old target is read from
        /// attachedTarget.
        /// </summary>
        private void ClearAttachedTarget()
        {
            UnregisterStuckFollower();
            attachedTarget = null;
        }

        /// <summary>
        /// Registers only when stuck, enabled and attached; this can run repeatedly for the same
        /// target.
        /// </summary>
        private void RegisterStuckFollowerIfNeeded()
        {
            if (Stuck && currentEnabled && attachedTarget != null)
            {
                ClipOnController.RegisterStuckFollower(attachedTarget, this);
            }
        }

        private void UnregisterStuckFollower()
        {
            if (attachedTarget != null)
            {
                ClipOnController.UnregisterStuckFollower(attachedTarget, this);
            }
        }

        /// <summary>
        /// Projects ClipPoint's world position, using the footprint-clamped variant when
        /// ClampToTargetWidth is set.
        /// </summary>
        private bool TryProjectOnTarget(ProductControllerClipOnTarget target, out ClipOnController.PathResult result)
        {
            if (ClampToTargetWidth)
            {
                return target.TryProjectClampedToFootprint(
                    ClipPoint.position,
                    TryGetVisualFootprintExtents,
                    out result);
            }

            return target.TryProject(ClipPoint.position, out result);
        }

        /// <summary>
        /// Prefers the attached target's owner id; while that is unavailable the parsed pending id
        /// is written back, so an unresolved link survives a save and load.
        /// </summary>
        private string GetSerializedAttachedTargetSceneProductId()
        {
            if (!Stuck)
            {
                return string.Empty;
            }

            if (attachedTarget != null && attachedTarget.OwnerProductController != null && !string.IsNullOrEmpty(attachedTarget.OwnerProductController.SceneProductId))
            {
                return attachedTarget.OwnerProductController.SceneProductId;
            }

            return pendingTargetSceneProductId ?? string.Empty;
        }

        /// <summary>
        /// Removes this component as a stuck follower of its target when it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterStuckFollower();
        }

        /// <summary>
        /// Estimates, for a placement with the given tangent and normal, how far the visible hull
        /// reaches either way along the flattened tangent from ClipPoint. The rotation is the one
        /// ApplyPathResult would set under auto-face, otherwise the current one, and the matrix
        /// carries rotation and scale but no translation. Example: hull offsets x = -0.1 and 0.3,
        /// identity rotation, scale 1 and tangent +x give min -0.1 and max 0.3. Returns false
        /// without a usable tangent or hull.
        /// </summary>
        internal bool TryGetVisualFootprintExtents(Vector3 worldTangent, Vector3 worldNormal, out float minExtent, out float maxExtent)
        {
            minExtent = 0f;
            maxExtent = 0f;

            if (ClipPoint == null)
            {
                return false;
            }

            var tangent = FlattenDirection(worldTangent);
            if (tangent.sqrMagnitude <= 0.000001f)
            {
                return false;
            }

            EnsureVisualSupportPoints();
            if (cachedVisualRootLocalPoints == null || cachedVisualRootLocalPoints.Length == 0)
            {
                return false;
            }

            var estimatedRotation = transform.rotation;
            var flatNormal = FlattenDirection(worldNormal);
            if (currentAutoFace && ClipFace != null && flatNormal.sqrMagnitude > 0.000001f)
            {
                estimatedRotation = Quaternion.LookRotation(flatNormal, Vector3.up) *
                                    Quaternion.Euler(0, currentManualYawOffset, 0) *
                                    Quaternion.Inverse(ClipFace.localRotation);
            }

            var estimatedMatrix = Matrix4x4.TRS(Vector3.zero, estimatedRotation, transform.lossyScale);
            var hasPoint = false;

            for (var i = 0; i < cachedVisualRootLocalPoints.Length; i++)
            {
                var rootLocalPoint = cachedVisualRootLocalPoints[i] - cachedClipRootLocalPoint;
                rootLocalPoint.y = 0f;
                var estimatedLocalPoint = estimatedMatrix.MultiplyVector(rootLocalPoint);
                var extent = Vector3.Dot(estimatedLocalPoint, tangent);
                if (!hasPoint)
                {
                    minExtent = extent;
                    maxExtent = extent;
                    hasPoint = true;
                    continue;
                }

                if (extent < minExtent)
                {
                    minExtent = extent;
                }

                if (extent > maxExtent)
                {
                    maxExtent = extent;
                }
            }

            return hasPoint;
        }

        /// <summary>
        /// Finds the greatest distance any hull point lies behind ClipPoint, opposite the flattened
        /// normal, in this transform's local space; points in front count as zero. Example: a
        /// normal along local +z and a hull point at z = -0.02 from ClipPoint give 0.02. Returns 0
        /// for a vertical normal or an empty hull.
        /// </summary>
        private float CalculateVisualBackOverhang(Vector3 worldNormal)
        {
            if (ClipPoint == null)
            {
                return 0f;
            }

            var backDirectionWorld = FlattenDirection(worldNormal);
            if (backDirectionWorld.sqrMagnitude <= 0.000001f)
            {
                return 0f;
            }

            EnsureVisualSupportPoints();
            if (cachedVisualRootLocalPoints == null || cachedVisualRootLocalPoints.Length == 0)
            {
                return 0f;
            }

            var backDirectionLocal = transform.InverseTransformDirection(backDirectionWorld);
            backDirectionLocal.y = 0f;
            // A normal that becomes vertical in local space gives no usable direction.
            if (backDirectionLocal.sqrMagnitude <= 0.000001f)
            {
                return 0f;
            }

            backDirectionLocal.Normalize();
            var maxBackOverhang = 0f;

            for (var i = 0; i < cachedVisualRootLocalPoints.Length; i++)
            {
                var rootLocalPoint = cachedVisualRootLocalPoints[i] - cachedClipRootLocalPoint;
                rootLocalPoint.y = 0f;
                var backPlaneCoordinate = Vector3.Dot(rootLocalPoint, backDirectionLocal);
                if (backPlaneCoordinate < -maxBackOverhang)
                {
                    maxBackOverhang = -backPlaneCoordinate;
                }
            }

            return maxBackOverhang;
        }

        /// <summary>
        /// Builds the hull cache once, and a non-empty cache is reused even if the meshes later
        /// change. Only meshes whose object is active in the hierarchy and whose renderer is
        /// enabled contribute. An empty result is stored as null, so the next call tries again.
        /// </summary>
        private void EnsureVisualSupportPoints()
        {
            if (cachedVisualRootLocalPoints != null && cachedVisualRootLocalPoints.Length > 0)
            {
                return;
            }

            if (ClipPoint == null)
            {
                cachedVisualRootLocalPoints = null;
                cachedClipRootLocalPoint = Vector3.zero;
                return;
            }

            cachedClipRootLocalPoint = transform.InverseTransformPoint(ClipPoint.position);
            var rootLocalPoints = new List<Vector3>();
            // Inactive children are included in the search and filtered out below.
            var meshFilters = GetComponentsInChildren<MeshFilter>(true);
            foreach (var meshFilter in meshFilters)
            {
                if (meshFilter == null || meshFilter.sharedMesh == null || !meshFilter.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var renderer = meshFilter.GetComponent<Renderer>();
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                AddMeshSupportPoints(meshFilter, rootLocalPoints);
            }

            cachedClipRootLocalPoint.y = 0f;
            var cachedPoints = BuildHorizontalHull(rootLocalPoints);
            cachedVisualRootLocalPoints = cachedPoints.Length > 0 ? cachedPoints : null;
        }

        private void AddMeshSupportPoints(MeshFilter meshFilter, List<Vector3> rootLocalPoints)
        {
            var sharedMesh = meshFilter.sharedMesh;
            if (sharedMesh == null)
            {
                return;
            }

            // Readable meshes give every vertex. Other meshes fall back to the eight corners of
            // their local bounds, a coarser outline that still encloses the mesh.
            if (sharedMesh.isReadable)
            {
                var vertices = sharedMesh.vertices;
                for (var i = 0; i < vertices.Length; i++)
                {
                    AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(vertices[i]), rootLocalPoints);
                }

                return;
            }

            var bounds = sharedMesh.bounds;
            var min = bounds.min;
            var max = bounds.max;
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(min.x, min.y, min.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(min.x, min.y, max.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(min.x, max.y, min.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(min.x, max.y, max.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(max.x, min.y, min.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(max.x, min.y, max.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(max.x, max.y, min.z)), rootLocalPoints);
            AddRootLocalSupportPoint(meshFilter.transform.TransformPoint(new Vector3(max.x, max.y, max.z)), rootLocalPoints);
        }

        private void AddRootLocalSupportPoint(Vector3 worldPoint, List<Vector3> rootLocalPoints)
        {
            // Points are stored in this transform's local space with height dropped, ready for the
            // 2D hull.
            var rootLocalPoint = transform.InverseTransformPoint(worldPoint);
            rootLocalPoint.y = 0f;
            rootLocalPoints.Add(rootLocalPoint);
        }

        /// <summary>
        /// Computes a 2D convex hull in the x/z plane by the monotone-chain method. Points are
        /// sorted by x then z, near duplicates closer than 1e-6 are dropped, and two or fewer
        /// remaining points are returned as they are. A lower chain is built left to right and an
        /// upper chain right to left. A non-positive turn pops the last point, so collinear points
        /// are removed and the hull winds counterclockwise. Example: a unit square's corners plus
        /// its centre yield just the four corners.
        /// </summary>
        private static Vector3[] BuildHorizontalHull(List<Vector3> rootLocalPoints)
        {
            if (rootLocalPoints == null || rootLocalPoints.Count == 0)
            {
                return new Vector3[0];
            }

            var points = new List<Vector2>(rootLocalPoints.Count);
            for (var i = 0; i < rootLocalPoints.Count; i++)
            {
                points.Add(new Vector2(rootLocalPoints[i].x, rootLocalPoints[i].z));
            }

            points.Sort((a, b) =>
            {
                var xComparison = a.x.CompareTo(b.x);
                return xComparison != 0 ? xComparison : a.y.CompareTo(b.y);
            });

            var unique = new List<Vector2>(points.Count);
            for (var i = 0; i < points.Count; i++)
            {
                if (unique.Count == 0 || (points[i] - unique[unique.Count - 1]).sqrMagnitude > 1e-12f)
                {
                    unique.Add(points[i]);
                }
            }

            if (unique.Count <= 2)
            {
                var result = new Vector3[unique.Count];
                for (var i = 0; i < unique.Count; i++)
                {
                    result[i] = new Vector3(unique[i].x, 0f, unique[i].y);
                }

                return result;
            }

            var hull = new List<Vector2>();
            for (var i = 0; i < unique.Count; i++)
            {
                while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], unique[i]) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }

                hull.Add(unique[i]);
            }

            var lowerHullCount = hull.Count;
            for (var i = unique.Count - 2; i >= 0; i--)
            {
                while (hull.Count > lowerHullCount && Cross(hull[hull.Count - 2], hull[hull.Count - 1], unique[i]) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }

                hull.Add(unique[i]);
            }

            // The closing point repeats the first one and is removed.
            if (hull.Count > 1)
            {
                hull.RemoveAt(hull.Count - 1);
            }

            var cachedPoints = new Vector3[hull.Count];
            for (var i = 0; i < hull.Count; i++)
            {
                cachedPoints[i] = new Vector3(hull[i].x, 0f, hull[i].y);
            }

            return cachedPoints;
        }

        /// <summary>
        /// Positive when origin, a, b turn left (counterclockwise), zero when the three points are
        /// collinear.
        /// </summary>
        private static float Cross(Vector2 origin, Vector2 a, Vector2 b)
        {
            return (a.x - origin.x) * (b.y - origin.y) - (a.y - origin.y) * (b.x - origin.x);
        }

        /// <summary>
        /// Drops the height and normalizes; a vertical or zero input returns Vector3.forward, e.g.
        /// (0, 1, 0) gives (0, 0, 1), so callers always get a unit vector.
        /// </summary>
        private static Vector3 FlattenDirection(Vector3 direction)
        {
            direction.y = 0f;
            return direction.sqrMagnitude > 0.000001f ? direction.normalized : Vector3.forward;
        }

        /// <summary>
        /// Yaw in degrees about the up axis: +z gives 0, +x gives 90, -x gives -90.
        /// </summary>
        private static float YawFromDirection(Vector3 direction)
        {
            direction = FlattenDirection(direction);
            return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }
    }
}
