/*
 * Seats a clamp model on the top edge of a wall surface and, optionally, on a roof edge, and keeps
 * that seating valid every frame and whenever connected products are moved or rotated. Attach
 * calls choose a surface pose and the matching variant model, then move the clamp root so its
 * calibrated socket meets the edge, fit the jaws and snapshot the linked roots. LateUpdate
 * compares those snapshots to decide between two repairs: moving the roof product to satisfy every
 * clamp on it, or sliding this clamp's roof parameter on a roof that stays fixed. Every solve
 * checks floor safety and a residual tolerance, and restores its snapshots on failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers.SmartClamps
{
    /// <summary>
    /// One controller per GameObject. The static scratch lists below are shared by every instance,
    /// so all roof-graph and wall-assembly solves run one at a time on the same lists.
    /// </summary>
    [DisallowMultipleComponent]
    public class SmartClampController : MonoBehaviour
    {
        /// <summary>
        /// Threshold for squared direction lengths, squared edge lengths, jaw spans and parameter
        /// steps. Anything at or below it counts as zero, so a near-degenerate edge or axis makes
        /// the calling method fail or fall back instead of normalizing noise.
        /// </summary>
        private const float DirectionEpsilon = 0.000001f;
        /// <summary>
        /// World distance (0.01 mm) beyond which a wall root or clamp root counts as moved since
        /// the last linked snapshot. The clamp-root test compares a squared delta against the
        /// square of this value.
        /// </summary>
        private const float LinkedRootMoveEpsilon = 0.00001f;
        /// <summary>
        /// Number of consecutive fixed-roof re-anchor failures allowed before the roof link is
        /// dropped. The first two failures only log and keep the roof; the third detaches it and
        /// raises RoofAttachmentAutoDetached.
        /// </summary>
        private const int FixedRoofReanchorFailureAutoDetachThreshold = 3;
        /// <summary>
        /// World height of the floor used by every floor-safety check in this class.
        /// </summary>
        private const float FloorPlaneY = 0f;
        /// <summary>
        /// Slack (1 mm) below the floor plane before a point or a bounds minimum counts as below
        /// the floor.
        /// </summary>
        private const float FloorContactTolerance = 0.001f;
        /// <summary>
        /// While attaching, a clamp root may sit up to 5 cm below the floor, as long as its
        /// product's collider bounds stay within FloorContactTolerance of the floor.
        /// </summary>
        private const float ClampRootAttachmentFloorAllowance = 0.05f;
        /// <summary>
        /// When a check opts into the bounds allowance, product collider bounds may reach 0.75 m
        /// below the floor. ELB wall products and connected-assembly products get this allowance.
        /// </summary>
        private const float ProductBoundsFloorAllowance = 0.75f;
        /// <summary>
        /// Lower limit of the seating residual tolerance; GetConstraintResidualTolerance never
        /// returns less than 5 cm.
        /// </summary>
        private const float ConstraintResidualToleranceFloor = 0.05f;

        [SerializeField]
        public Transform rootToMove;

        [SerializeField]
        public Transform freeHeightPivot;

        [SerializeField]
        public Transform wallClipPoint;

        [SerializeField]
        public bool alignRootToWallSurface;

        [SerializeField]
        public bool enableJawFit;

        [SerializeField]
        public float horizontalEdgeInset;

        [SerializeField]
        public float roofSeatingInsertionOffset;

        [SerializeField]
        public SmartClampFacing facing = SmartClampFacing.Front;

        [SerializeField]
        public SmartClampDragInfluenceMode dragInfluenceMode = SmartClampDragInfluenceMode.ClampOnly;

        [SerializeField]
        public bool wallOnlyMovement;

        [SerializeField]
        public VariantBinding[] variants;

        [SerializeField]
        public float maxWallAttachDistance = 0.45f;

        [SerializeField]
        public float maxRoofAttachDistance = 0.45f;

        [SerializeField]
        public bool resetUnattachedLocalRotation = true;

        [SerializeField]
        public bool maintainAttachmentPose = true;

        [SerializeField]
        public bool limitToConfiguredVariants = true;

        [SerializeField]
        public bool limitHorizontalMoveToWallEdge = true;

        [SerializeField]
        public bool keepRenderedBoundsInsideWallEdge = true;

        [SerializeField]
        public float wallYawOffsetDegrees = 90f;

        [SerializeField]
        public float roofSeatingAlongEdgeOffset = 0.05f;

        [SerializeField]
        public float roofSeatingVerticalOffset = -0.07466f;

        /// <summary>
        /// These hidden values are read only when egfRoofCalibration or elbRoofCalibration is null,
        /// in BuildLegacySeatingCalibration and GetRoofCalibration. The grip biases pass through
        /// Mathf.Abs there, so their sign is dropped.
        /// </summary>
        [HideInInspector]
        public float egfRoofSeatingVerticalOffset = -0.006f;

        [HideInInspector]
        public float egfRoofSeatingInsertionOffset = -0.022f;

        [HideInInspector]
        public float egfRoofGripFaceBias = 0.003f;

        [HideInInspector]
        public float elbRoofSeatingVerticalOffset = -0.07466f;

        [HideInInspector]
        public float elbRoofSeatingInsertionOffset = -0.032f;

        [HideInInspector]
        public float elbRoofGripFaceBias = -0.00525f;

        /// <summary>
        /// When enabled, Awake sets the local rotation of every variant root with an ELB wall to a
        /// yaw of elbGeometryYawCorrectionDegrees about up. This happens once per instance and is
        /// skipped for an angle within DirectionEpsilon of zero.
        /// </summary>
        [SerializeField]
        public bool applyElbGeometryYawCorrection = true;

        [SerializeField]
        public float elbGeometryYawCorrectionDegrees = 180f;

        /// <summary>
        /// Per-kind roof values used to build a seating calibration when the matching
        /// SmartClampSeatingCalibration is null; GetRoofCalibration also returns them.
        /// </summary>
        [SerializeField]
        public RoofSeatingCalibration egfRoofCalibration = new RoofSeatingCalibration
        {
            roofKind = SmartClampSurfaceKind.EGF,
            insertionOffset = -0.022f,
            gripFaceBiasTarget = GripFaceBiasTarget.MovableFace,
            gripFaceBias = 0.003f,
            wallUpOffset = -0.006f
        };

        [SerializeField]
        public RoofSeatingCalibration elbRoofCalibration = new RoofSeatingCalibration
        {
            roofKind = SmartClampSurfaceKind.ELB,
            insertionOffset = -0.032f,
            gripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
            gripFaceBias = 0.00525f,
            wallUpOffset = -0.07466f
        };

        /// <summary>
        /// Seating calibration for the EGF kind and for any kind other than ELB. Wall values apply
        /// when the wall is not ELB, and roof values when the roof is not ELB.
        /// GetConstraintResidualTolerance also reads its wall grip clearance.
        /// </summary>
        [SerializeField]
        public SmartClampSeatingCalibration egfSeatingCalibration = new SmartClampSeatingCalibration
        {
            kind = SmartClampSurfaceKind.EGF,
            wallProfileInsetScale = 0.5f,
            wallGripFaceClearance = 0.0015f,
            wallGripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
            wallAdditionalInsertionOffset = 0f,
            wallAdditionalUpOffset = 0f,
            roofEdgeLateralOffset = 0.05f,
            roofUpOffset = -0.006f,
            seatVisibleRoofInsertionFace = true,
            roofInsertionOffset = -0.022f,
            seatVisibleRoofGripMouthCenter = false,
            roofVisibleGripMouthCenterOffset = 0f,
            roofGripFaceBiasTarget = GripFaceBiasTarget.MovableFace,
            roofGripFaceBias = 0.003f,
            calibrationSource =
                "20260513-1239: EGF visible roof face sits 0.030000m inside the SmartClampSurfaceMetadata edge on the insertion axis. Keep the named -0.022m EGF insertion target, but seat the measured visible roof profile face on it instead of the metadata marker; no random horizontal bias added."
        };

        /// <summary>
        /// ELB counterpart, chosen when the wall or the roof is ELB. Unlike the EGF entry it leaves
        /// the visible roof insertion face unseated, so its roof insertion offset acts only along
        /// the computed insertion direction.
        /// </summary>
        [SerializeField]
        public SmartClampSeatingCalibration elbSeatingCalibration = new SmartClampSeatingCalibration
        {
            kind = SmartClampSurfaceKind.ELB,
            wallProfileInsetScale = 0.5f,
            wallGripFaceClearance = 0.0015f,
            wallGripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
            wallAdditionalInsertionOffset = 0f,
            wallAdditionalUpOffset = 0f,
            roofEdgeLateralOffset = 0.05f,
            roofUpOffset = -0.07466f,
            seatVisibleRoofInsertionFace = false,
            roofInsertionOffset = -0.032f,
            seatVisibleRoofGripMouthCenter = false,
            roofVisibleGripMouthCenterOffset = 0f,
            roofGripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
            roofGripFaceBias = 0.00525f,
            calibrationSource =
                "20260513-1220: ELB shallow bite solve. Upper mouth face -0.002160m, roof top offset 0.071000m, target top clearance 0.001500m, lower shelf top -0.146536m; roofUpOffset=-0.074660m gives top clearance 0.001500m and bottom clearance 0.022875m."
        };

        /// <summary>
        /// Currently attached surfaces. Every path in this class that clears the wall also clears
        /// the roof.
        /// </summary>
        private SmartClampSurfaceMetadata wallSurface;
        private SmartClampSurfaceMetadata roofSurface;
        /// <summary>
        /// Edge parameters in 0..1 along each surface's edge; a roof link that has never been set
        /// starts at the middle.
        /// </summary>
        private float wallNormalizedPosition;
        private float roofNormalizedPosition = 0.5f;
        /// <summary>
        /// Variant currently shown, kept in step with the attached surface kinds by ApplyWallPose
        /// and ApplyRoofPose.
        /// </summary>
        private SmartClampVariantId activeVariantId;
        /// <summary>
        /// World rotation of the root recorded once, before any attachment rotates it, and restored
        /// when resetUnattachedLocalRotation is false.
        /// </summary>
        private Quaternion unattachedRotation = Quaternion.identity;
        private bool hasRecordedUnattachedRotation;
        /// <summary>
        /// Keeps the ELB yaw correction from being applied twice.
        /// </summary>
        private bool hasAppliedVariantGeometryCorrections;
        /// <summary>
        /// Wall-root pose and clamp-root position captured after each successful linked solve.
        /// RefreshCurrentAttachment compares against them to tell whether the wall product or the
        /// clamp was moved since. They are meaningful only while hasLinkedRootSnapshot is true,
        /// which requires both surfaces.
        /// </summary>
        private bool hasLinkedRootSnapshot;
        private Vector3 lastLinkedWallRootPosition;
        private Quaternion lastLinkedWallRootRotation;
        private Vector3 lastLinkedClampRootPosition;
        /// <summary>
        /// Consecutive fixed-roof re-anchor failures, compared with
        /// FixedRoofReanchorFailureAutoDetachThreshold.
        /// </summary>
        private int fixedRoofReanchorFailureCount;
        /// <summary>
        /// Renderer arrays per variant root, filled on first request and including inactive
        /// children. Enabled and active renderers are filtered out at use.
        /// </summary>
        private readonly Dictionary<GameObject, Renderer[]> renderersByVariantRoot = new Dictionary<GameObject, Renderer[]>();
        /// <summary>
        /// Products whose stacking this clamp has suppressed. ReconcileSurfaceStackingSuppression
        /// keeps this set equal to the current wall and roof owner products.
        /// </summary>
        private readonly HashSet<ProductController> suppressedSurfaceProducts = new HashSet<ProductController>();

        /// <summary>
        /// Scratch lists shared by every instance. Each user clears them before filling and again
        /// before returning, so code that is iterating one of them must not call a method that
        /// clears or refills the same list.
        /// </summary>
        private static readonly List<SmartClampController> RoofGraphControllers = new List<SmartClampController>();
        private static readonly List<RoofSolveSample> RoofGraphSamples = new List<RoofSolveSample>();
        private static readonly List<SmartClampController> WallRootControllers = new List<SmartClampController>();
        private static readonly List<ControllerAttachmentSnapshot> WallRootSnapshots = new List<ControllerAttachmentSnapshot>();
        /// <summary>
        /// Shared empty result for a null variant root, so callers can loop without a null check.
        /// </summary>
        private static readonly Renderer[] EmptyRenderers = Array.Empty<Renderer>();
        /// <summary>
        /// Registry of enabled controllers, kept by OnEnable, OnDisable and OnDestroy. The
        /// collectors prune destroyed entries from it and also scan the scene as a fallback.
        /// </summary>
        private static readonly List<SmartClampController> ActiveControllers = new List<SmartClampController>();

        [Serializable]
        public class VariantBinding
        {
            public SmartClampVariantId variantId;
            public GameObject root;
            /// <summary>
            /// Seating points on the model. The wall socket is moved onto the wall edge point, and
            /// the roof socket is where the roof seating target starts.
            /// </summary>
            public Transform wallSocket;
            public Transform roofSocket;
            /// <summary>
            /// Direction references: the wall axis's right vector is the fallback horizontal move
            /// axis, and the offset from the roof socket to the roof axis position gives the roof
            /// insertion direction.
            /// </summary>
            public Transform wallAxis;
            public Transform roofAxis;
            /// <summary>
            /// Marker pairs at the fixed and movable jaw faces. Their span is the grip opening, and
            /// their direction is the grip axis used in seating and in FitJaw.
            /// </summary>
            public Transform wallFixedFaceMarker;
            public Transform wallMovableFaceMarker;
            public Transform roofFixedFaceMarker;
            public Transform roofMovableFaceMarker;
            /// <summary>
            /// Transforms that FitJaw moves. When unset, the renderer nearest each movable marker
            /// is used.
            /// </summary>
            public Transform wallMovableFaceTransform;
            public Transform roofMovableFaceTransform;
        }

        /// <summary>
        /// Raised only when HasWallAttachment actually changes, carrying the new value.
        /// </summary>
        public event Action<bool> WallAttachmentChanged;
        /// <summary>
        /// Raised after the roof link is dropped, either because a roof graph solve failed or
        /// because fixed-roof re-anchoring failed too many times in a row.
        /// </summary>
        public event Action RoofAttachmentAutoDetached;

        public SmartClampSurfaceMetadata WallSurface => wallSurface;
        public SmartClampSurfaceMetadata RoofSurface => roofSurface;
        public bool HasWallAttachment => wallSurface != null;
        public float WallNormalizedPosition => wallNormalizedPosition;
        public float RoofNormalizedPosition => roofNormalizedPosition;
        public SmartClampVariantId ActiveVariantId => activeVariantId;
        public SmartClampFacing Facing => facing;
        public SmartClampDragInfluenceMode DragInfluenceMode => dragInfluenceMode;
        public bool WallOnlyMovement => wallOnlyMovement;
        /// <summary>
        /// Two-way view of dragInfluenceMode. Writing false sets ClampOnly, so a FollowLocked mode
        /// reads as false and is replaced on any write.
        /// </summary>
        public bool MoveConnectedPartsWithClamp
        {
            get => dragInfluenceMode == SmartClampDragInfluenceMode.DriveConnectedAssembly;
            set => SetDragInfluenceMode(value ? SmartClampDragInfluenceMode.DriveConnectedAssembly : SmartClampDragInfluenceMode.ClampOnly);
        }
        /// <summary>
        /// Identity strings of the attached surfaces, or empty when nothing is attached.
        /// RestoreState accepts them to find the same surfaces again.
        /// </summary>
        public string WallSurfaceSceneProductId => GetSurfaceSceneProductId(wallSurface);
        public string RoofSurfaceSceneProductId => GetSurfaceSceneProductId(roofSurface);
        public string WallSurfaceId => GetSurfaceId(wallSurface);
        public string RoofSurfaceId => GetSurfaceId(roofSurface);

        /// <summary>
        /// Brings the roof into agreement with this clamp once the wall pose is set. With no roof
        /// it succeeds at once. Unless it is forced or the clamp drives the assembly, it only
        /// checks that the current roof pose evaluates and sits above the floor, and the roof
        /// product stays where it is.
        /// </summary>
        private bool TrySolveLinkedRoofGraph(SmartClampPose wallPose, bool forceMoveRoofRoot, out string failureReason)
        {
            failureReason = string.Empty;
            if (roofSurface == null)
            {
                return true;
            }

            Transform roofRoot = GetSurfaceRoot(roofSurface);
            if (roofRoot == null)
            {
                failureReason = "linked roof has no root transform";
                return false;
            }

            if (!forceMoveRoofRoot && dragInfluenceMode != SmartClampDragInfluenceMode.DriveConnectedAssembly)
            {
                return roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose currentRoofPose) &&
                       ValidateSurfacePoseAboveFloor(currentRoofPose, "roof", out failureReason);
            }

            // The forced or driving case moves the whole roof product, taking every other clamp
            // linked to it into account.
            return TrySolveRoofGraphForRoot(roofRoot, this, out failureReason);
        }

        /// <summary>
        /// Moves one roof product so that every clamp linked to it is seated. It builds a sample
        /// per clamp, rotates the roof root about the driver clamp's roof edge point by that
        /// clamp's frame rotation, then shifts it by the mean remaining gap across all clamps. Any
        /// failure restores the root and empties the scratch lists. On success each clamp
        /// re-applies its roof pose and snapshots its roots.
        /// </summary>
        private static bool TrySolveRoofGraphForRoot(Transform roofRoot, SmartClampController driver, out string failureReason)
        {
            failureReason = string.Empty;
            RoofGraphControllers.Clear();
            RoofGraphSamples.Clear();
            CollectRoofGraphControllers(roofRoot);
            // Sorting by instance id makes the clamp order, and with it the fallback driver,
            // independent of the order in which clamps were found.
            RoofGraphControllers.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));

            RoofSolveSample driverSample = default;
            bool foundDriver = false;
            for (int i = 0; i < RoofGraphControllers.Count; i++)
            {
                SmartClampController controller = RoofGraphControllers[i];
                // One clamp with a broken or below-floor pose rejects the whole graph, since the
                // roof cannot be solved without it.
                if (!controller.TryBuildRoofSolveSample(out RoofSolveSample sample))
                {
                    failureReason = "controller " + controller.name + " has incomplete roof constraint geometry";
                    RoofGraphControllers.Clear();
                    RoofGraphSamples.Clear();
                    return false;
                }

                RoofGraphSamples.Add(sample);
                // The first sample acts as driver until the requested driver is reached. If driver
                // is not in the graph, the clamp with the lowest id drives.
                if (!foundDriver || controller == driver)
                {
                    driverSample = sample;
                    foundDriver = true;
                }
            }

            if (!foundDriver)
            {
                failureReason = "no linked roof constraints found";
                return false;
            }

            RootTransformSnapshot rootSnapshot = new RootTransformSnapshot
            {
                position = roofRoot.position,
                rotation = roofRoot.rotation
            };

            // The root is rotated about the driver's roof edge point, so that point stays fixed.
            // For a rotation of 90° about up with the pivot at the origin, a root at (1,0,0) goes
            // to (0,0,-1).
            Vector3 pivot = driverSample.roofPose.edgePoint;
            Quaternion rotationDelta = driverSample.rotationDelta;
            Quaternion targetRootRotation = rotationDelta * rootSnapshot.rotation;
            Vector3 targetRootPosition = pivot + rotationDelta * (rootSnapshot.position - pivot);
            Vector3 translationCorrection = Vector3.zero;
            // The rotation is applied before sampling targets, because each clamp reads its roof
            // pose from the moved roof.
            roofRoot.SetPositionAndRotation(targetRootPosition, targetRootRotation);

            // With the rotation in place, each clamp reports the gap between its current roof edge
            // point and its seating target; these gaps are summed here and averaged below.
            for (int i = 0; i < RoofGraphSamples.Count; i++)
            {
                RoofSolveSample sample = RoofGraphSamples[i];
                if (!sample.controller.TryGetTargetForCurrentRoofSample(
                        sample.wallPose,
                        out Vector3 currentAnchor,
                        out Vector3 transformedTarget))
                {
                    failureReason = "controller " + sample.controller.name + " could not solve rotated roof mouth target";
                    roofRoot.SetPositionAndRotation(rootSnapshot.position, rootSnapshot.rotation);
                    RoofGraphControllers.Clear();
                    RoofGraphSamples.Clear();
                    return false;
                }

                translationCorrection += transformedTarget - currentAnchor;
            }

            // Averaging splits any disagreement between clamps. Gaps of 2 cm and 0 cm move the
            // root 1 cm and leave each clamp 1 cm off, which must then fit within the residual
            // tolerance. foundDriver already guarantees at least one sample, so the Max only
            // guards the division.
            translationCorrection /= Mathf.Max(1, RoofGraphSamples.Count);
            roofRoot.SetPositionAndRotation(targetRootPosition + translationCorrection, targetRootRotation);
            // Floor checks run before the residual checks; either failure restores the roof root's
            // pose from before the solve.
            if (!ValidateRoofGraphFloorSafety(roofRoot, out failureReason))
            {
                roofRoot.SetPositionAndRotation(rootSnapshot.position, rootSnapshot.rotation);
                RoofGraphControllers.Clear();
                RoofGraphSamples.Clear();
                return false;
            }

            if (!ValidateSolvedRoofGraph(out failureReason))
            {
                roofRoot.SetPositionAndRotation(rootSnapshot.position, rootSnapshot.rotation);
                RoofGraphControllers.Clear();
                RoofGraphSamples.Clear();
                return false;
            }

            // Stored roof poses are refreshed only now, so variants and jaws follow the roof that
            // was finally accepted.
            for (int i = 0; i < RoofGraphSamples.Count; i++)
            {
                SmartClampController controller = RoofGraphSamples[i].controller;
                if (controller.roofSurface != null && controller.roofSurface.TryEvaluate(controller.roofNormalizedPosition, out SmartClampPose roofPose))
                {
                    controller.ApplyRoofPose(roofPose);
                    controller.CaptureLinkedRootSnapshot();
                }
            }

            RoofGraphControllers.Clear();
            RoofGraphSamples.Clear();
            return true;
        }

        /// <summary>
        /// Appends, without clearing first, every enabled clamp that has both surfaces and whose
        /// roof belongs to roofRoot. The registry is read first, then a scene scan that includes
        /// inactive objects; duplicates are skipped.
        /// </summary>
        private static void CollectRoofGraphControllers(Transform roofRoot)
        {
            // Iterating backwards lets destroyed entries be removed in place.
            for (int i = ActiveControllers.Count - 1; i >= 0; i--)
            {
                SmartClampController controller = ActiveControllers[i];
                if (controller == null)
                {
                    ActiveControllers.RemoveAt(i);
                    continue;
                }

                TryAddRoofGraphController(controller, roofRoot);
            }

            SmartClampController[] controllers = FindObjectsOfType<SmartClampController>(true);
            for (int i = 0; i < controllers.Length; i++)
            {
                TryAddRoofGraphController(controllers[i], roofRoot);
            }
        }

        private static void TryAddRoofGraphController(SmartClampController candidate, Transform roofRoot)
        {
            // A clamp with no wall is left out even if it names this roof, because the solve needs
            // a wall pose for every sample.
            if (candidate == null ||
                !candidate.isActiveAndEnabled ||
                candidate.wallSurface == null ||
                candidate.roofSurface == null ||
                GetSurfaceRoot(candidate.roofSurface) != roofRoot ||
                RoofGraphControllers.Contains(candidate))
            {
                return;
            }

            RoofGraphControllers.Add(candidate);
        }

        /// <summary>
        /// True when another enabled clamp with both surfaces already links the roof product that
        /// owns targetRoofSurface. Such a roof is held by that clamp and is not moved to suit this
        /// one.
        /// </summary>
        private bool IsRoofRootLinkedByAnotherClamp(SmartClampSurfaceMetadata targetRoofSurface)
        {
            Transform targetRoofRoot = GetSurfaceRoot(targetRoofSurface);
            if (targetRoofRoot == null)
            {
                return false;
            }

            // Uses the shared roof scratch list, so it must not run while a roof graph solve is
            // still using that list.
            RoofGraphControllers.Clear();
            CollectRoofGraphControllers(targetRoofRoot);
            bool linkedByAnotherClamp = false;
            for (int i = 0; i < RoofGraphControllers.Count; i++)
            {
                SmartClampController candidate = RoofGraphControllers[i];
                if (candidate != null && candidate != this)
                {
                    linkedByAnotherClamp = true;
                    break;
                }
            }

            RoofGraphControllers.Clear();
            return linkedByAnotherClamp;
        }

        /// <summary>
        /// Links a roof that another clamp already holds. If a clamp on the same wall product holds
        /// it, this clamp only slides along its wall. Otherwise the whole wall product is yawed and
        /// moved to meet the roof.
        /// </summary>
        private bool AttachRoofByMovingClampToFixedRoof(
            SmartClampSurfaceMetadata targetRoofSurface,
            SmartClampPose fixedRoofPose,
            SmartClampPose currentWallPose,
            bool preferMinimalWallAssemblyMotion = false)
        {
            Transform roofRoot = GetSurfaceRoot(targetRoofSurface);
            Transform wallRoot = GetSurfaceRoot(wallSurface);
            if (roofRoot == null || wallRoot == null)
            {
                Debug.LogWarning("[SmartClamp] Fixed roof link rejected for " + name + ": missing wall or roof root", this);
                return false;
            }

            bool roofRootIsLinkedByAnotherClamp = IsRoofRootLinkedByAnotherClampOnWallRoot(roofRoot, wallRoot);
            return roofRootIsLinkedByAnotherClamp
                ? AttachRoofBySlidingClampToFixedRoof(targetRoofSurface, fixedRoofPose, currentWallPose)
                : AttachRoofByMovingWallAssemblyToFixedRoof(targetRoofSurface, fixedRoofPose, preferMinimalWallAssemblyMotion);
        }

        /// <summary>
        /// Snapshots this clamp and both product roots, links the roof, then searches the wall edge
        /// for the parameter that seats this clamp on the fixed roof edge. Any failure restores all
        /// three snapshots and logs the reason.
        /// </summary>
        private bool AttachRoofBySlidingClampToFixedRoof(
            SmartClampSurfaceMetadata targetRoofSurface,
            SmartClampPose fixedRoofPose,
            SmartClampPose currentWallPose)
        {
            Transform clampRoot = rootToMove != null ? rootToMove : transform;
            ClampAttachmentSnapshot clampSnapshot = CaptureClampAttachmentSnapshot(clampRoot);
            Transform roofRoot = GetSurfaceRoot(targetRoofSurface);
            Transform wallRoot = GetSurfaceRoot(wallSurface);
            var roofRootSnapshot = CaptureRootTransformSnapshot(roofRoot);
            var wallRootSnapshot = CaptureRootTransformSnapshot(wallRoot);

            // The roof is set before any wall pose is applied, so that ApplyWallPose chooses the
            // wall-and-roof variant whose sockets the search measures.
            roofSurface = targetRoofSurface;
            roofNormalizedPosition = fixedRoofPose.normalizedPosition;

            // Keep this wall-side clamp in its current pose. Only the new roof-side clamp slides.
            if (!ApplyWallPose(currentWallPose))
            {
                RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
                RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
                RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
                Debug.LogWarning("[SmartClamp] Fixed roof link rejected for " + name + ": wall pose would violate floor safety", this);
                return false;
            }

            // The search applies every pose it evaluates, so the chosen pose has to be applied
            // again afterwards.
            if (TrySolveWallPoseForFixedRoof(fixedRoofPose, currentWallPose.normalizedPosition, out SmartClampPose solvedWallPose, out string failureReason))
            {
                if (ApplyWallPose(solvedWallPose))
                {
                    ApplyRoofPose(fixedRoofPose);
                    // Snapshotting the roots keeps the next refresh from reading this attach as a
                    // move of the wall product or the clamp.
                    CaptureLinkedRootSnapshot();
                    return true;
                }

                failureReason = "solved wall pose would violate floor safety";
            }

            RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
            RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
            RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
            Debug.LogWarning("[SmartClamp] Fixed roof link rejected for " + name + ": " + failureReason, this);
            return false;
        }

        /// <summary>
        /// Moves the wall product so that this clamp meets a fixed roof, trying the current facing
        /// and then its opposite. Each attempt starts from the same snapshots and is scored by
        /// insertion alignment, residual and, optionally, wall motion. The winner is solved a
        /// second time because the later attempt leaves its own state behind. On total failure
        /// every root, every clamp on the wall, and the facing are restored.
        /// </summary>
        private bool AttachRoofByMovingWallAssemblyToFixedRoof(
            SmartClampSurfaceMetadata targetRoofSurface,
            SmartClampPose fixedRoofPose,
            bool preferMinimalWallAssemblyMotion = false)
        {
            Transform roofRoot = GetSurfaceRoot(targetRoofSurface);
            Transform wallRoot = GetSurfaceRoot(wallSurface);
            if (roofRoot == null || wallRoot == null)
            {
                Debug.LogWarning("[SmartClamp] Fixed roof wall-assembly link rejected for " + name + ": missing wall or roof root", this);
                return false;
            }

            var roofRootSnapshot = CaptureRootTransformSnapshot(roofRoot);
            var wallRootSnapshot = CaptureRootTransformSnapshot(wallRoot);
            SmartClampFacing originalFacing = facing;

            // Snapshots every clamp on the wall product, so each attempt and the failure path can
            // put them all back.
            CollectWallRootControllers(wallRoot);
            CaptureWallRootSnapshots();

            SmartClampFacing primaryFacing = originalFacing;
            bool solvedPrimary = TrySolveWallAssemblyToFixedRoof(
                targetRoofSurface,
                fixedRoofPose,
                primaryFacing,
                wallRoot,
                wallRootSnapshot,
                out string primaryFailureReason);

            // These defaults rank an unsolved attempt worst on every score.
            float primaryConstraintResidual = float.MaxValue;
            float primaryFacingAlignment = -1f;
            float primaryMotion = float.MaxValue;
            if (solvedPrimary)
            {
                solvedPrimary = TryGetCurrentRoofConstraintScore(
                    out primaryConstraintResidual,
                    out primaryFacingAlignment,
                    out primaryFailureReason);
                if (solvedPrimary && preferMinimalWallAssemblyMotion)
                {
                    primaryMotion = GetRootTransformMotionScore(wallRoot, wallRootSnapshot);
                }
            }

            // The opposite facing is always tried as well, because a clamp mirrored to the other
            // side of the wall may fit the roof where the current one cannot.
            SmartClampFacing alternateFacing = primaryFacing == SmartClampFacing.Back
                ? SmartClampFacing.Front
                : SmartClampFacing.Back;
            float alternateConstraintResidual = float.MaxValue;
            float alternateFacingAlignment = -1f;
            float alternateMotion = float.MaxValue;
            bool solvedAlternate = TrySolveWallAssemblyToFixedRoof(
                targetRoofSurface,
                fixedRoofPose,
                alternateFacing,
                wallRoot,
                wallRootSnapshot,
                out string alternateFailureReason);
            if (solvedAlternate)
            {
                solvedAlternate = TryGetCurrentRoofConstraintScore(
                    out alternateConstraintResidual,
                    out alternateFacingAlignment,
                    out alternateFailureReason);
                if (solvedAlternate && preferMinimalWallAssemblyMotion)
                {
                    alternateMotion = GetRootTransformMotionScore(wallRoot, wallRootSnapshot);
                }
            }

            // The primary facing wins when only it solved, or when IsWallAssemblyCandidateBetter
            // ranks it strictly higher; an exact tie goes to the alternate.
            bool preferPrimary = solvedPrimary &&
                                 (!solvedAlternate ||
                                  IsWallAssemblyCandidateBetter(
                                      primaryConstraintResidual,
                                      primaryFacingAlignment,
                                      primaryMotion,
                                      alternateConstraintResidual,
                                      alternateFacingAlignment,
                                      alternateMotion,
                                      preferMinimalWallAssemblyMotion));
            bool preferAlternate = solvedAlternate && !preferPrimary;
            if (preferPrimary)
            {
                // Solving again reproduces the chosen state, because the alternate attempt ran
                // last and left its own poses.
                solvedPrimary = TrySolveWallAssemblyToFixedRoof(
                    targetRoofSurface,
                    fixedRoofPose,
                    primaryFacing,
                    wallRoot,
                    wallRootSnapshot,
                    out primaryFailureReason);
                if (solvedPrimary)
                {
                    // Snapshots every clamp on the moved wall, so RefreshCurrentAttachment does
                    // not treat this solve as a user move of the wall product.
                    CaptureWallRootControllerSnapshots(wallRoot);
                    ClearWallRootScratch();
                    return true;
                }
            }
            else if (preferAlternate)
            {
                solvedAlternate = TrySolveWallAssemblyToFixedRoof(
                    targetRoofSurface,
                    fixedRoofPose,
                    alternateFacing,
                    wallRoot,
                    wallRootSnapshot,
                    out alternateFailureReason);
                if (solvedAlternate)
                {
                    CaptureWallRootControllerSnapshots(wallRoot);
                    ClearWallRootScratch();
                    return true;
                }
            }

            RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
            RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
            RestoreWallRootSnapshots();
            ClearWallRootScratch();
            facing = originalFacing;
            // The log reports both attempts when the second one produced a reason.
            string failureReason = string.IsNullOrEmpty(alternateFailureReason)
                ? primaryFailureReason
                : primaryFailureReason + "; opposite facing: " + alternateFailureReason;
            Debug.LogWarning("[SmartClamp] Fixed roof wall-assembly link rejected for " + name + ": " + failureReason, this);
            return false;
        }

        /// <summary>
        /// Copies the attachment fields and the clamp root's pose, so a failed solve can return
        /// this clamp exactly to where it was.
        /// </summary>
        private ClampAttachmentSnapshot CaptureClampAttachmentSnapshot(Transform clampRoot)
        {
            return new ClampAttachmentSnapshot
            {
                wallSurface = wallSurface,
                roofSurface = roofSurface,
                wallNormalizedPosition = wallNormalizedPosition,
                roofNormalizedPosition = roofNormalizedPosition,
                activeVariantId = activeVariantId,
                hasLinkedRootSnapshot = hasLinkedRootSnapshot,
                lastLinkedWallRootPosition = lastLinkedWallRootPosition,
                lastLinkedWallRootRotation = lastLinkedWallRootRotation,
                lastLinkedClampRootPosition = lastLinkedClampRootPosition,
                clampRoot = CaptureRootTransformSnapshot(clampRoot)
            };
        }

        /// <summary>
        /// After restoring the fields and the root, the saved variant is activated again and the
        /// jaws re-fitted, because a solve may have switched variants or moved jaw faces.
        /// </summary>
        private void RestoreClampAttachmentSnapshot(ClampAttachmentSnapshot snapshot, Transform clampRoot)
        {
            wallSurface = snapshot.wallSurface;
            roofSurface = snapshot.roofSurface;
            wallNormalizedPosition = snapshot.wallNormalizedPosition;
            roofNormalizedPosition = snapshot.roofNormalizedPosition;
            activeVariantId = snapshot.activeVariantId;
            hasLinkedRootSnapshot = snapshot.hasLinkedRootSnapshot;
            lastLinkedWallRootPosition = snapshot.lastLinkedWallRootPosition;
            lastLinkedWallRootRotation = snapshot.lastLinkedWallRootRotation;
            lastLinkedClampRootPosition = snapshot.lastLinkedClampRootPosition;
            RestoreRootTransformSnapshot(clampRoot, snapshot.clampRoot);
            SetActiveVariant(activeVariantId);
            ApplyJawFit();
        }

        /// <summary>
        /// A null root gives a default snapshot, which is harmless because restoring skips null
        /// roots.
        /// </summary>
        private static RootTransformSnapshot CaptureRootTransformSnapshot(Transform root)
        {
            return root == null
                ? default
                : new RootTransformSnapshot { position = root.position, rotation = root.rotation };
        }

        private static void RestoreRootTransformSnapshot(Transform root, RootTransformSnapshot snapshot)
        {
            if (root != null)
            {
                root.SetPositionAndRotation(snapshot.position, snapshot.rotation);
            }
        }

        /// <summary>
        /// Finds the wall edge parameter at which this clamp's roof seating target best meets the
        /// fixed roof edge point. From the starting parameter it takes up to six projection steps,
        /// then also scores both ends of the edge. Every evaluation applies its wall pose, so the
        /// clamp ends at the last pose evaluated and the caller must apply solvedWallPose itself.
        /// </summary>
        private bool TrySolveWallPoseForFixedRoof(
            SmartClampPose fixedRoofPose,
            float startingNormalizedPosition,
            out SmartClampPose solvedWallPose,
            out string failureReason)
        {
            solvedWallPose = default;
            failureReason = string.Empty;
            if (wallSurface == null || wallSurface.edgeStart == null || wallSurface.edgeEnd == null)
            {
                failureReason = "linked wall edge is unavailable";
                return false;
            }

            Vector3 edgeStart = wallSurface.edgeStart.position;
            Vector3 edgeVector = wallSurface.edgeEnd.position - edgeStart;
            float edgeLengthSq = edgeVector.sqrMagnitude;
            // Edges are compared by squared length, so an edge under about 1 mm long counts as
            // degenerate here.
            if (edgeLengthSq <= DirectionEpsilon)
            {
                failureReason = "linked wall edge has no measurable length";
                return false;
            }

            float normalizedPosition = Mathf.Clamp01(startingNormalizedPosition);
            float bestResidual = float.MaxValue;
            Vector3 bestTarget = Vector3.zero;
            if (!TryEvaluateFixedRoofResidual(
                    normalizedPosition,
                    fixedRoofPose,
                    out solvedWallPose,
                    out bestTarget,
                    out bestResidual))
            {
                failureReason = "could not evaluate fixed-roof seating residual";
                return false;
            }

            // The loop's first pass evaluates the starting parameter again, so the first step has
            // valid numbers to work from.
            float current = normalizedPosition;
            for (int i = 0; i < 6; i++)
            {
                if (!TryEvaluateFixedRoofResidual(
                        current,
                        fixedRoofPose,
                        out SmartClampPose candidateWallPose,
                        out Vector3 candidateTarget,
                        out float candidateResidual))
                {
                    failureReason = "could not evaluate fixed-roof seating residual";
                    return false;
                }

                if (candidateResidual < bestResidual)
                {
                    bestResidual = candidateResidual;
                    normalizedPosition = current;
                    solvedWallPose = candidateWallPose;
                    bestTarget = candidateTarget;
                }

                Vector3 toTarget = fixedRoofPose.edgePoint - candidateTarget;
                // Projecting the gap onto the edge vector and dividing by the squared length turns
                // metres into an edge parameter. For a 2 m edge along x and a 0.5 m gap along x,
                // the step is (0.5·2)/4 = 0.25.
                float deltaNormalized = Vector3.Dot(toTarget, edgeVector) / edgeLengthSq;
                float next = Mathf.Clamp01(current + deltaNormalized);
                // Stops once clamping to 0..1, or convergence, makes the step negligible.
                if (Mathf.Abs(next - current) <= DirectionEpsilon)
                {
                    break;
                }

                current = next;
            }

            // Both edge ends are scored too, and replace the best only with a strictly smaller
            // residual.
            TryUseBetterFixedRoofCandidate(0f, fixedRoofPose, ref normalizedPosition, ref solvedWallPose, ref bestResidual, ref bestTarget);
            TryUseBetterFixedRoofCandidate(1f, fixedRoofPose, ref normalizedPosition, ref solvedWallPose, ref bestResidual, ref bestTarget);

            // The best result must still fall within the derived tolerance; otherwise the seat is
            // rejected even though a best parameter exists.
            float tolerance = GetConstraintResidualTolerance();
            if (bestResidual > tolerance)
            {
                failureReason = $"fixed roof clamp-to-wall residual {bestResidual:0.000000}m exceeds derived tolerance {tolerance:0.000000}m";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ranks two wall-assembly results. Higher insertion alignment wins first, then the smaller
        /// residual, then, only when asked for, the smaller wall motion; values within 1e-6 tie on
        /// that criterion. Example: alignments 1.0 and 0.98 choose the first even if its residual
        /// is larger.
        /// </summary>
        private static bool IsWallAssemblyCandidateBetter(
            float candidateResidual,
            float candidateAlignment,
            float candidateMotion,
            float currentResidual,
            float currentAlignment,
            float currentMotion,
            bool preferMinimalMotion)
        {
            const float AlignmentEpsilon = 0.000001f;
            if (candidateAlignment > currentAlignment + AlignmentEpsilon)
            {
                return true;
            }

            if (currentAlignment > candidateAlignment + AlignmentEpsilon)
            {
                return false;
            }

            if (Mathf.Abs(candidateResidual - currentResidual) > AlignmentEpsilon)
            {
                return candidateResidual < currentResidual;
            }

            return preferMinimalMotion && candidateMotion < currentMotion;
        }

        /// <summary>
        /// Adds metres of translation to radians of rotation, so 0.1 m plus 90° scores 0.1 + 1.571
        /// = 1.671. A null root scores worst.
        /// </summary>
        private static float GetRootTransformMotionScore(Transform root, RootTransformSnapshot snapshot)
        {
            if (root == null)
            {
                return float.MaxValue;
            }

            return Vector3.Distance(root.position, snapshot.position) +
                   Quaternion.Angle(root.rotation, snapshot.rotation) * Mathf.Deg2Rad;
        }

        /// <summary>
        /// True when another clamp whose wall belongs to wallRoot already links roofRoot; in that
        /// case only this clamp may slide, and the shared wall product stays put.
        /// </summary>
        private bool IsRoofRootLinkedByAnotherClampOnWallRoot(Transform roofRoot, Transform wallRoot)
        {
            if (roofRoot == null || wallRoot == null)
            {
                return false;
            }

            RoofGraphControllers.Clear();
            CollectRoofGraphControllers(roofRoot);
            bool linkedToDifferentWall = false;
            for (int i = 0; i < RoofGraphControllers.Count; i++)
            {
                SmartClampController candidate = RoofGraphControllers[i];
                if (candidate != null && candidate != this && GetSurfaceRoot(candidate.wallSurface) == wallRoot)
                {
                    linkedToDifferentWall = true;
                    break;
                }
            }

            RoofGraphControllers.Clear();
            return linkedToDifferentWall;
        }

        /// <summary>
        /// One wall-assembly attempt for a given facing. It restores the wall product and its
        /// clamps, applies the current wall pose, yaws the wall product about this clamp's wall
        /// edge point so the mouth direction matches the roof's inward direction horizontally,
        /// seats the clamp again, then shifts the product horizontally onto the roof edge point.
        /// Height differences are not corrected here; they are left to the residual checks.
        /// </summary>
        private bool TrySolveWallAssemblyToFixedRoof(
            SmartClampSurfaceMetadata targetRoofSurface,
            SmartClampPose fixedRoofPose,
            SmartClampFacing candidateFacing,
            Transform wallRoot,
            RootTransformSnapshot wallSnapshot,
            out string failureReason)
        {
            failureReason = string.Empty;
            // Each attempt starts from the same saved state, so two attempts never add up.
            RestoreRootTransformSnapshot(wallRoot, wallSnapshot);
            RestoreWallRootSnapshots();
            facing = candidateFacing;
            roofSurface = targetRoofSurface;
            roofNormalizedPosition = fixedRoofPose.normalizedPosition;

            if (wallSurface == null || !wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose currentWallPose))
            {
                failureReason = "linked wall edge is unavailable";
                return false;
            }

            if (!ApplyWallPose(currentWallPose))
            {
                failureReason = "wall-assembly starting pose would violate floor safety";
                return false;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null || !TryGetDesiredRoofFrame(active, currentWallPose, fixedRoofPose.edgeDirection, out Vector3 mouthEdgeDirection, out Vector3 mouthInsertionDirection))
            {
                failureReason = "could not build wall-assembly roof mouth frame";
                return false;
            }

            Vector3 wallUp = currentWallPose.up.sqrMagnitude > DirectionEpsilon
                ? currentWallPose.up.normalized
                : Vector3.up;
            // The inward direction of the roof is the opposite of its outward normal; a degenerate
            // normal leaves zero, and the yaw then falls back to edge directions.
            Vector3 fixedInsertionDirection = fixedRoofPose.outwardNormal.sqrMagnitude > DirectionEpsilon
                ? -fixedRoofPose.outwardNormal.normalized
                : Vector3.zero;
            if (!TryGetPlanarYawRotation(
                    mouthEdgeDirection,
                    mouthInsertionDirection,
                    fixedRoofPose.edgeDirection,
                    fixedInsertionDirection,
                    wallUp,
                    out Quaternion yawRotation))
            {
                failureReason = "could not compute wall-assembly yaw solve";
                return false;
            }

            // The yaw moves the wall product and everything under it, including the wall edge, so
            // the wall pose is evaluated again afterwards.
            RotateTransformAround(wallRoot, currentWallPose.edgePoint, yawRotation);
            if (!wallSurface.TryEvaluate(wallNormalizedPosition, out currentWallPose))
            {
                failureReason = "linked wall edge became invalid after yaw solve";
                return false;
            }

            if (!ApplyWallPose(currentWallPose))
            {
                failureReason = "wall-assembly yaw solve would violate floor safety";
                return false;
            }

            // The variant is read again in case applying the new wall pose switched it.
            active = GetActiveVariant();
            if (active == null || !TryGetDesiredRoofFrame(active, currentWallPose, fixedRoofPose.edgeDirection, out Vector3 targetEdgeDirection, out Vector3 targetInsertionDirection))
            {
                failureReason = "could not rebuild wall-assembly roof mouth frame after yaw solve";
                return false;
            }

            Vector3 seatedTarget = GetRoofSeatingTarget(
                active,
                currentWallPose,
                fixedRoofPose,
                targetEdgeDirection,
                targetInsertionDirection);
            // Projecting onto the plane normal to wall up keeps the product at its height; only
            // horizontal translation is applied.
            Vector3 translation = Vector3.ProjectOnPlane(fixedRoofPose.edgePoint - seatedTarget, wallUp);
            wallRoot.position += translation;

            // ELB wall products may reach the 0.75 m bounds allowance below the floor.
            bool belowFloorAllowed = wallSurface != null && wallSurface.kind == SmartClampSurfaceKind.ELB;
            // Every clamp on the moved wall product is then seated again and re-validated,
            // including its roof residual, so one clamp's fit cannot break another's.
            if (!ValidateProductRootFloorSafety(wallRoot, "wall assembly", out failureReason, belowFloorAllowed) ||
                !ReapplyWallRootControllers(wallRoot, out failureReason) ||
                !ValidateWallRootControllers(wallRoot, out failureReason))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Yaw about up that turns the source horizontal direction onto the target's. Insertion
        /// directions are used, or edge directions when either insertion is nearly vertical.
        /// Example: source +x and target +z about +y give a signed angle of -90°, and
        /// AngleAxis(-90, up) does turn +x onto +z.
        /// </summary>
        private static bool TryGetPlanarYawRotation(
            Vector3 sourceEdgeDirection,
            Vector3 sourceInsertionDirection,
            Vector3 targetEdgeDirection,
            Vector3 targetInsertionDirection,
            Vector3 up,
            out Quaternion yawRotation)
        {
            yawRotation = Quaternion.identity;
            Vector3 sourceForward = Vector3.ProjectOnPlane(sourceInsertionDirection, up);
            Vector3 targetForward = Vector3.ProjectOnPlane(targetInsertionDirection, up);
            if (sourceForward.sqrMagnitude <= DirectionEpsilon || targetForward.sqrMagnitude <= DirectionEpsilon)
            {
                sourceForward = Vector3.ProjectOnPlane(sourceEdgeDirection, up);
                targetForward = Vector3.ProjectOnPlane(targetEdgeDirection, up);
            }

            if (sourceForward.sqrMagnitude <= DirectionEpsilon || targetForward.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            float angle = Vector3.SignedAngle(sourceForward.normalized, targetForward.normalized, up.normalized);
            yawRotation = Quaternion.AngleAxis(angle, up.normalized);
            return true;
        }

        /// <summary>
        /// Fills WallRootControllers with the enabled clamps whose wall belongs to wallRoot, from
        /// the registry and a scene scan; a null root leaves the list empty.
        /// </summary>
        private static void CollectWallRootControllers(Transform wallRoot)
        {
            WallRootControllers.Clear();
            if (wallRoot == null)
            {
                return;
            }

            for (int i = ActiveControllers.Count - 1; i >= 0; i--)
            {
                SmartClampController controller = ActiveControllers[i];
                if (controller == null)
                {
                    ActiveControllers.RemoveAt(i);
                    continue;
                }

                TryAddWallRootController(controller, wallRoot);
            }

            SmartClampController[] controllers = FindObjectsOfType<SmartClampController>(true);
            for (int i = 0; i < controllers.Length; i++)
            {
                TryAddWallRootController(controllers[i], wallRoot);
            }
        }

        private static void TryAddWallRootController(SmartClampController candidate, Transform wallRoot)
        {
            if (candidate == null ||
                !candidate.isActiveAndEnabled ||
                candidate.wallSurface == null ||
                GetSurfaceRoot(candidate.wallSurface) != wallRoot ||
                WallRootControllers.Contains(candidate))
            {
                return;
            }

            WallRootControllers.Add(candidate);
        }

        /// <summary>
        /// Snapshots every collected clamp, so CollectWallRootControllers must run first.
        /// </summary>
        private static void CaptureWallRootSnapshots()
        {
            WallRootSnapshots.Clear();
            for (int i = 0; i < WallRootControllers.Count; i++)
            {
                SmartClampController controller = WallRootControllers[i];
                if (controller == null)
                {
                    continue;
                }

                Transform clampRoot = controller.rootToMove != null ? controller.rootToMove : controller.transform;
                WallRootSnapshots.Add(new ControllerAttachmentSnapshot
                {
                    controller = controller,
                    clampRoot = clampRoot,
                    attachment = controller.CaptureClampAttachmentSnapshot(clampRoot)
                });
            }
        }

        /// <summary>
        /// Controllers destroyed since the snapshot are skipped.
        /// </summary>
        private static void RestoreWallRootSnapshots()
        {
            for (int i = 0; i < WallRootSnapshots.Count; i++)
            {
                ControllerAttachmentSnapshot snapshot = WallRootSnapshots[i];
                if (snapshot.controller != null)
                {
                    snapshot.controller.RestoreClampAttachmentSnapshot(snapshot.attachment, snapshot.clampRoot);
                }
            }
        }

        /// <summary>
        /// Seats every clamp on the moved wall product again at its stored wall parameter and
        /// re-applies its stored roof parameter, failing at the first floor violation. It collects
        /// the list again, replacing any earlier contents.
        /// </summary>
        private static bool ReapplyWallRootControllers(Transform wallRoot, out string failureReason)
        {
            failureReason = string.Empty;
            CollectWallRootControllers(wallRoot);
            for (int i = 0; i < WallRootControllers.Count; i++)
            {
                SmartClampController controller = WallRootControllers[i];
                if (controller == null ||
                    controller.wallSurface == null ||
                    !controller.wallSurface.TryEvaluate(controller.wallNormalizedPosition, out SmartClampPose wallPose))
                {
                    failureReason = "wall-root controller lost its wall surface during wall assembly solve";
                    return false;
                }

                if (!controller.ApplyWallPose(wallPose))
                {
                    failureReason = controller.name + ": wall-root controller pose would violate floor safety";
                    return false;
                }

                // Roof poses are only re-applied here; the roof product itself is not moved.
                if (controller.roofSurface != null &&
                    controller.roofSurface.TryEvaluate(controller.roofNormalizedPosition, out SmartClampPose roofPose))
                {
                    if (!ValidateSurfacePoseAboveFloor(roofPose, "roof", out failureReason))
                    {
                        failureReason = controller.name + ": " + failureReason;
                        return false;
                    }

                    controller.ApplyRoofPose(roofPose);
                }
            }

            return true;
        }

        /// <summary>
        /// Collects again so every clamp now on the wall product gets a fresh snapshot.
        /// </summary>
        private static void CaptureWallRootControllerSnapshots(Transform wallRoot)
        {
            CollectWallRootControllers(wallRoot);
            for (int i = 0; i < WallRootControllers.Count; i++)
            {
                SmartClampController controller = WallRootControllers[i];
                if (controller != null)
                {
                    controller.CaptureLinkedRootSnapshot();
                }
            }
        }

        /// <summary>
        /// Checks the wall product against the floor, with the ELB allowance if any clamp on it
        /// sits on an ELB wall. Then each clamp's own floor safety is checked and, where a roof is
        /// linked, its roof residual.
        /// </summary>
        private static bool ValidateWallRootControllers(Transform wallRoot, out string failureReason)
        {
            failureReason = string.Empty;
            CollectWallRootControllers(wallRoot);
            bool belowFloorAllowed = false;
            for (int i = 0; i < WallRootControllers.Count; i++)
            {
                SmartClampController controller = WallRootControllers[i];
                if (controller != null &&
                    controller.wallSurface != null &&
                    controller.wallSurface.kind == SmartClampSurfaceKind.ELB)
                {
                    belowFloorAllowed = true;
                    break;
                }
            }

            if (!ValidateProductRootFloorSafety(wallRoot, "wall root", out failureReason, belowFloorAllowed))
            {
                return false;
            }

            for (int i = 0; i < WallRootControllers.Count; i++)
            {
                SmartClampController controller = WallRootControllers[i];
                if (controller == null)
                {
                    continue;
                }

                if (!ValidateControllerFloorSafety(controller, out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }

                if (controller.roofSurface != null && !controller.ValidateCurrentRoofConstraint(out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }
            }

            return true;
        }

        private bool ValidateCurrentRoofConstraint(out string failureReason)
        {
            failureReason = string.Empty;
            return TryGetCurrentRoofConstraintScore(out _, out _, out failureReason);
        }

        /// <summary>
        /// Scores how well the current roof pose fits this clamp. residual is the distance from the
        /// roof edge point to the seating target and must fall within tolerance. insertionAlignment
        /// is the cosine between the desired insertion direction and the roof's inward direction,
        /// both flattened across the edge, or -1 when either is degenerate: matching directions
        /// give 1, perpendicular ones 0.
        /// </summary>
        private bool TryGetCurrentRoofConstraintScore(out float residual, out float insertionAlignment, out string failureReason)
        {
            residual = float.MaxValue;
            insertionAlignment = -1f;
            failureReason = string.Empty;
            if (wallSurface == null ||
                roofSurface == null ||
                !wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose wallPose) ||
                !roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose roofPose))
            {
                failureReason = "constraint became invalid during wall assembly solve";
                return false;
            }

            if (!ValidateControllerFloorSafety(this, out failureReason) ||
                !ValidateSurfacePoseAboveFloor(wallPose, "wall", out failureReason) ||
                !ValidateSurfacePoseAboveFloor(roofPose, "roof", out failureReason))
            {
                return false;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null || !TryGetDesiredRoofFrame(
                    active,
                    wallPose,
                    roofPose.edgeDirection,
                    out Vector3 targetEdgeDirection,
                    out Vector3 targetInsertionDirection))
            {
                failureReason = "could not rebuild roof mouth frame";
                return false;
            }

            Vector3 currentInsertionDirection = roofPose.outwardNormal.sqrMagnitude > DirectionEpsilon
                ? -roofPose.outwardNormal.normalized
                : Vector3.zero;
            // Alignment is computed even when the residual later fails, but a failed result is not
            // used for ranking.
            if (currentInsertionDirection.sqrMagnitude > DirectionEpsilon)
            {
                Vector3 flatTarget = Vector3.ProjectOnPlane(targetInsertionDirection, targetEdgeDirection);
                Vector3 flatCurrent = Vector3.ProjectOnPlane(currentInsertionDirection, targetEdgeDirection);
                if (flatTarget.sqrMagnitude > DirectionEpsilon &&
                    flatCurrent.sqrMagnitude > DirectionEpsilon)
                {
                    insertionAlignment = Vector3.Dot(flatTarget.normalized, flatCurrent.normalized);
                }
            }

            Vector3 targetPoint = GetRoofSeatingTarget(
                active,
                wallPose,
                roofPose,
                targetEdgeDirection,
                targetInsertionDirection);
            residual = Vector3.Distance(roofPose.edgePoint, targetPoint);
            float tolerance = GetConstraintResidualTolerance();
            if (residual > tolerance)
            {
                failureReason = $"residual {residual:0.000000}m exceeds derived tolerance {tolerance:0.000000}m";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empties both wall scratch lists so later callers start clean.
        /// </summary>
        private static void ClearWallRootScratch()
        {
            WallRootControllers.Clear();
            WallRootSnapshots.Clear();
        }

        /// <summary>
        /// Replaces the best result only with a strictly smaller residual; a failed evaluation
        /// leaves it unchanged.
        /// </summary>
        private void TryUseBetterFixedRoofCandidate(
            float candidateT,
            SmartClampPose fixedRoofPose,
            ref float bestT,
            ref SmartClampPose bestWallPose,
            ref float bestResidual,
            ref Vector3 bestTarget)
        {
            if (!TryEvaluateFixedRoofResidual(candidateT, fixedRoofPose, out SmartClampPose candidateWallPose, out Vector3 candidateTarget, out float candidateResidual))
            {
                return;
            }

            if (candidateResidual < bestResidual)
            {
                bestT = candidateT;
                bestWallPose = candidateWallPose;
                bestResidual = candidateResidual;
                bestTarget = candidateTarget;
            }
        }

        /// <summary>
        /// Applies the wall pose at the given parameter, clamped to 0..1, then measures the
        /// distance from the fixed roof edge point to the seating target. Applying is needed
        /// because the target is read from live socket transforms, and it leaves the clamp at that
        /// pose. A floor failure inside ApplyWallPose clears both attachments, so callers rely on
        /// their snapshots to recover.
        /// </summary>
        private bool TryEvaluateFixedRoofResidual(
            float normalizedWallPosition,
            SmartClampPose fixedRoofPose,
            out SmartClampPose wallPose,
            out Vector3 targetPoint,
            out float residual)
        {
            wallPose = default;
            targetPoint = Vector3.zero;
            residual = float.MaxValue;

            if (wallSurface == null ||
                !wallSurface.TryEvaluate(Mathf.Clamp01(normalizedWallPosition), out wallPose) ||
                !ApplyWallPose(wallPose) ||
                !ValidateSurfacePoseAboveFloor(wallPose, "wall", out _) ||
                !ValidateSurfacePoseAboveFloor(fixedRoofPose, "roof", out _))
            {
                return false;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null ||
                !TryGetDesiredRoofFrame(active, wallPose, fixedRoofPose.edgeDirection, out Vector3 targetEdgeDirection, out Vector3 targetInsertionDirection))
            {
                return false;
            }

            targetPoint = GetRoofSeatingTarget(active, wallPose, fixedRoofPose, targetEdgeDirection, targetInsertionDirection);
            residual = Vector3.Distance(fixedRoofPose.edgePoint, targetPoint);
            return true;
        }

        /// <summary>
        /// When this clamp is dragged with DriveConnectedAssembly, slides every other clamp on the
        /// same roof along its own wall edge by the part of the drag that runs along that edge, and
        /// snapshots each one that moved.
        /// </summary>
        private void MoveLinkedClampRootsByWorldDelta(Vector3 worldDelta)
        {
            Transform roofRoot = roofSurface != null ? GetSurfaceRoot(roofSurface) : null;
            if (roofRoot == null)
            {
                return;
            }

            RoofGraphControllers.Clear();
            CollectRoofGraphControllers(roofRoot);
            for (int i = 0; i < RoofGraphControllers.Count; i++)
            {
                SmartClampController controller = RoofGraphControllers[i];
                if (controller == null || controller == this)
                {
                    continue;
                }

                if (controller.MoveAlongWallEdgeByWorldDelta(worldDelta))
                {
                    controller.CaptureLinkedRootSnapshot();
                }
            }

            RoofGraphControllers.Clear();
        }

        /// <summary>
        /// Converts a world delta into an edge parameter change, clamps the result to 0..1 and
        /// applies the pose. For example, 0.3 m along a 1.5 m edge is 0.3·1.5/2.25 = 0.2. It
        /// returns false when the parameter does not change, for instance at an end of the edge.
        /// </summary>
        private bool MoveAlongWallEdgeByWorldDelta(Vector3 worldDelta)
        {
            if (wallSurface == null || wallSurface.edgeStart == null || wallSurface.edgeEnd == null)
            {
                return false;
            }

            Vector3 edgeStart = wallSurface.edgeStart.position;
            Vector3 edgeVector = wallSurface.edgeEnd.position - edgeStart;
            float edgeLengthSq = edgeVector.sqrMagnitude;
            if (edgeLengthSq <= DirectionEpsilon)
            {
                return false;
            }

            float deltaNormalized = Vector3.Dot(worldDelta, edgeVector) / edgeLengthSq;
            float nextNormalizedPosition = Mathf.Clamp01(wallNormalizedPosition + deltaNormalized);
            if (Mathf.Approximately(nextNormalizedPosition, wallNormalizedPosition))
            {
                return false;
            }

            return wallSurface.TryEvaluate(nextNormalizedPosition, out SmartClampPose wallPose) &&
                   ApplyWallPose(wallPose);
        }

        /// <summary>
        /// Records this clamp's current wall and roof poses, and the rotation that takes the roof's
        /// current edge/inward frame onto the frame the clamp mouth wants. It fails if either pose
        /// is invalid or below the floor.
        /// </summary>
        private bool TryBuildRoofSolveSample(out RoofSolveSample sample)
        {
            sample = default;
            if (wallSurface == null ||
                roofSurface == null ||
                !wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose wallPose) ||
                !roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose roofPose) ||
                !ValidateSurfacePoseAboveFloor(wallPose, "wall", out _) ||
                !ValidateSurfacePoseAboveFloor(roofPose, "roof", out _))
            {
                return false;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null ||
                !TryGetDesiredRoofFrame(
                    active,
                    wallPose,
                    roofPose.edgeDirection,
                    out Vector3 targetEdgeDirection,
                    out Vector3 targetInsertionDirection) ||
                !TryGetRotationBetweenFrames(
                    roofPose.edgeDirection,
                    -roofPose.outwardNormal,
                    targetEdgeDirection,
                    targetInsertionDirection,
                    out Quaternion rotationDelta))
            {
                return false;
            }

            sample = new RoofSolveSample
            {
                controller = this,
                wallPose = wallPose,
                roofPose = roofPose,
                rotationDelta = rotationDelta
            };
            return true;
        }

        /// <summary>
        /// After the roof has been rotated, evaluates this clamp's roof pose again and returns its
        /// edge point and its seating target; their difference is the translation still needed. The
        /// wall pose from the sample stays valid because rotating the roof does not move the wall.
        /// </summary>
        private bool TryGetTargetForCurrentRoofSample(
            SmartClampPose wallPose,
            out Vector3 currentAnchor,
            out Vector3 targetPoint)
        {
            currentAnchor = Vector3.zero;
            targetPoint = Vector3.zero;
            if (roofSurface == null ||
                !roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose roofPose) ||
                !ValidateSurfacePoseAboveFloor(roofPose, "roof", out _))
            {
                return false;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null ||
                !TryGetDesiredRoofFrame(
                    active,
                    wallPose,
                    roofPose.edgeDirection,
                    out Vector3 targetEdgeDirection,
                    out Vector3 targetInsertionDirection))
            {
                return false;
            }

            currentAnchor = roofPose.edgePoint;
            targetPoint = GetRoofSeatingTarget(
                active,
                wallPose,
                roofPose,
                targetEdgeDirection,
                targetInsertionDirection);
            return true;
        }

        /// <summary>
        /// Re-evaluates every sampled clamp against the moved roof: floor safety, the mouth frame,
        /// and the residual within each clamp's own tolerance.
        /// </summary>
        private static bool ValidateSolvedRoofGraph(out string failureReason)
        {
            failureReason = string.Empty;
            for (int i = 0; i < RoofGraphSamples.Count; i++)
            {
                SmartClampController controller = RoofGraphSamples[i].controller;
                if (controller == null ||
                    controller.wallSurface == null ||
                    controller.roofSurface == null ||
                    !controller.wallSurface.TryEvaluate(controller.wallNormalizedPosition, out SmartClampPose wallPose) ||
                    !controller.roofSurface.TryEvaluate(controller.roofNormalizedPosition, out SmartClampPose roofPose))
                {
                    failureReason = "constraint became invalid during solve";
                    return false;
                }

                if (!ValidateControllerFloorSafety(controller, out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }

                VariantBinding active = controller.GetActiveVariant();
                if (active == null ||
                    !controller.TryGetDesiredRoofFrame(
                        active,
                        wallPose,
                        roofPose.edgeDirection,
                        out Vector3 targetEdgeDirection,
                        out Vector3 targetInsertionDirection))
                {
                    failureReason = "controller " + controller.name + " could not rebuild roof mouth frame";
                    return false;
                }

                Vector3 targetPoint = controller.GetRoofSeatingTarget(
                    active,
                    wallPose,
                    roofPose,
                    targetEdgeDirection,
                    targetInsertionDirection);
                float residual = Vector3.Distance(roofPose.edgePoint, targetPoint);
                float tolerance = controller.GetConstraintResidualTolerance();
                if (residual > tolerance)
                {
                    failureReason = $"residual {residual:0.000000}m exceeds derived tolerance {tolerance:0.000000}m for {controller.name}";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Public entry for moving selected products: returns whether any connected assembly moved.
        /// The overload below can also report every product it moved.
        /// </summary>
        public static bool ApplyConnectedProductTranslation(HashSet<ProductController> selectedProductControllers, Vector3 worldOffset)
        {
            return ApplyConnectedProductTranslation(selectedProductControllers, worldOffset, null);
        }

        /// <summary>
        /// For each selected product that is not itself a clamp, gathers the assembly linked to it
        /// through clamps and moves the rest of that assembly by worldOffset, validating and
        /// rolling back each assembly separately. Offsets whose squared length is at most 1e-10
        /// (1e-5 m) are ignored.
        /// </summary>
        internal static bool ApplyConnectedProductTranslation(
            HashSet<ProductController> selectedProductControllers,
            Vector3 worldOffset,
            HashSet<ProductController> movedProductControllers)
        {
            if (selectedProductControllers == null ||
                selectedProductControllers.Count == 0 ||
                worldOffset.sqrMagnitude <= 0.0000000001f)
            {
                return false;
            }

            List<SmartClampController> allControllers = new List<SmartClampController>();
            CollectAllActiveControllers(allControllers);
            if (allControllers.Count == 0)
            {
                return false;
            }

            // Stays false, and the method returns early, when every selected product is null or
            // carries a SmartClampController itself.
            bool selectedIsClamp = false;
            foreach (ProductController selectedProductController in selectedProductControllers)
            {
                if (selectedProductController != null &&
                    selectedProductController.GetComponent<SmartClampController>() == null)
                {
                    selectedIsClamp = true;
                    break;
                }
            }

            if (!selectedIsClamp)
            {
                return false;
            }

            bool moved = false;
            HashSet<ProductController> visitedProducts = new HashSet<ProductController>();
            foreach (ProductController selectedProductController in selectedProductControllers)
            {
                if (selectedProductController == null || selectedProductController.GetComponent<SmartClampController>() != null)
                {
                    continue;
                }

                // Products already moved with an earlier selection's assembly are skipped, so each
                // assembly moves at most once.
                if (visitedProducts.Contains(selectedProductController))
                {
                    continue;
                }

                // A single selected wall product carrying a wall-only clamp is only reported as
                // moved; its assembly is not touched here.
                if (ShouldMoveSelectedWallOnly(
                        selectedProductController,
                        selectedProductControllers,
                        allControllers))
                {
                    visitedProducts.Add(selectedProductController);
                    AddMovedProduct(movedProductControllers, selectedProductController);
                    continue;
                }

                List<ProductController> componentProducts = new List<ProductController>();
                List<SmartClampController> componentControllers = new List<SmartClampController>();
                CollectConnectedAssembly(selectedProductController.transform, allControllers, componentProducts, componentControllers);
                // Products with no clamp link are skipped and not reported as moved.
                if (componentControllers.Count == 0)
                {
                    continue;
                }

                for (int i = 0; i < componentProducts.Count; i++)
                {
                    ProductController componentProduct = componentProducts[i];
                    if (componentProduct != null)
                    {
                        visitedProducts.Add(componentProduct);
                    }
                }

                if (ApplyConnectedAssemblyTranslation(componentProducts, componentControllers, selectedProductControllers, worldOffset))
                {
                    moved = true;
                    AddMovedProducts(movedProductControllers, componentProducts);
                }
            }

            return moved;
        }

        /// <summary>
        /// True only for a single-product selection whose product is the wall of some wall-only
        /// clamp.
        /// </summary>
        private static bool ShouldMoveSelectedWallOnly(
            ProductController selectedProduct,
            HashSet<ProductController> selectedProductControllers,
            List<SmartClampController> allControllers)
        {
            if (selectedProduct == null ||
                selectedProductControllers == null ||
                selectedProductControllers.Count != 1 ||
                allControllers == null)
            {
                return false;
            }

            Transform selectedRoot = selectedProduct.transform;
            for (int i = 0; i < allControllers.Count; i++)
            {
                SmartClampController controller = allControllers[i];
                if (controller != null &&
                    controller.WallOnlyMovement &&
                    GetSurfaceRoot(controller.wallSurface) == selectedRoot)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Limits a drag of a wall product to its wall edge when enabled clamps with
        /// wallOnlyMovement and a linked roof sit on it. All such clamps must agree on the axis
        /// within a dot product of 0.985 (about 10°), otherwise the move is blocked with a zero
        /// offset. Returns false, leaving the request unchanged, when no such clamp exists.
        /// </summary>
        internal static bool TryConstrainWallOnlySelectedProductMoveOffset(
            ProductController selectedProduct,
            Vector3 requestedOffset,
            out Vector3 constrainedOffset)
        {
            constrainedOffset = requestedOffset;
            if (selectedProduct == null)
            {
                return false;
            }

            List<SmartClampController> allControllers = new List<SmartClampController>();
            CollectAllActiveControllers(allControllers);
            if (allControllers.Count == 0)
            {
                return false;
            }

            bool foundWallOnlyController = false;
            Vector3 allowedAxis = Vector3.zero;
            Transform selectedRoot = selectedProduct.transform;
            for (int i = 0; i < allControllers.Count; i++)
            {
                SmartClampController controller = allControllers[i];
                if (controller == null ||
                    !controller.WallOnlyMovement ||
                    controller.roofSurface == null ||
                    GetSurfaceRoot(controller.wallSurface) != selectedRoot)
                {
                    continue;
                }

                // A clamp without a usable horizontal axis blocks the move, rather than letting it
                // go unconstrained.
                if (!TryGetWallOnlyHorizontalAxis(controller, out Vector3 axis))
                {
                    constrainedOffset = Vector3.zero;
                    return true;
                }

                if (!foundWallOnlyController)
                {
                    allowedAxis = axis;
                    foundWallOnlyController = true;
                    continue;
                }

                // Axes have no meaningful sign, so an opposite axis is flipped before the
                // comparison.
                if (Vector3.Dot(allowedAxis, axis) < 0f)
                {
                    axis = -axis;
                }

                if (Vector3.Dot(allowedAxis, axis) < 0.985f)
                {
                    constrainedOffset = Vector3.zero;
                    return true;
                }
            }

            if (!foundWallOnlyController)
            {
                return false;
            }

            // A non-finite request is turned into no motion instead of being projected.
            if (!IsFiniteVector(requestedOffset))
            {
                constrainedOffset = Vector3.zero;
                return true;
            }

            constrainedOffset = Vector3.Project(requestedOffset, allowedAxis);
            // The axis is already horizontal, so zeroing y here only removes rounding residue.
            constrainedOffset.y = 0f;
            if (!IsFiniteVector(constrainedOffset))
            {
                constrainedOffset = Vector3.zero;
            }

            return true;
        }

        /// <summary>
        /// Prefers the wall edge direction at the clamp's parameter, then the active variant's wall
        /// axis right vector; the result is flattened and normalized, and it fails when both are
        /// vertical or missing.
        /// </summary>
        private static bool TryGetWallOnlyHorizontalAxis(SmartClampController controller, out Vector3 axis)
        {
            axis = Vector3.zero;
            if (controller == null)
            {
                return false;
            }

            if (controller.wallSurface != null &&
                controller.wallSurface.TryEvaluate(controller.wallNormalizedPosition, out SmartClampPose wallPose))
            {
                axis = wallPose.edgeDirection;
            }

            if (axis.sqrMagnitude <= DirectionEpsilon)
            {
                VariantBinding active = controller.GetActiveVariant();
                if (active != null && active.wallAxis != null)
                {
                    axis = active.wallAxis.right;
                }
            }

            axis.y = 0f;
            if (axis.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            axis.Normalize();
            return true;
        }

        /// <summary>
        /// Rejects NaN and infinite components, which a projection onto a bad axis could produce.
        /// </summary>
        private static bool IsFiniteVector(Vector3 value)
        {
            return !float.IsNaN(value.x) &&
                   !float.IsNaN(value.y) &&
                   !float.IsNaN(value.z) &&
                   !float.IsInfinity(value.x) &&
                   !float.IsInfinity(value.y) &&
                   !float.IsInfinity(value.z);
        }

        private static void AddMovedProduct(HashSet<ProductController> movedProductControllers, ProductController product)
        {
            if (movedProductControllers != null && product != null)
            {
                movedProductControllers.Add(product);
            }
        }

        private static void AddMovedProducts(HashSet<ProductController> movedProductControllers, List<ProductController> componentProducts)
        {
            if (movedProductControllers == null)
            {
                return;
            }

            for (int i = 0; i < componentProducts.Count; i++)
            {
                ProductController product = componentProducts[i];
                if (product != null)
                {
                    movedProductControllers.Add(product);
                }
            }
        }

        /// <summary>
        /// Yaw counterpart of the translation entry. Each assembly containing a selected product
        /// that is not a clamp is rotated about rotationCenter by yawDeltaDegrees around world up,
        /// then validated and rolled back separately. The wall-only shortcut of translation is not
        /// applied here.
        /// </summary>
        public static bool ApplyConnectedProductRotation(
            HashSet<ProductController> selectedProductControllers,
            Vector3 rotationCenter,
            float yawDeltaDegrees)
        {
            if (selectedProductControllers == null ||
                selectedProductControllers.Count == 0 ||
                Mathf.Approximately(yawDeltaDegrees, 0f))
            {
                return false;
            }

            List<SmartClampController> allControllers = new List<SmartClampController>();
            CollectAllActiveControllers(allControllers);
            if (allControllers.Count == 0)
            {
                return false;
            }

            bool selectedIsClamp = false;
            foreach (ProductController selectedProductController in selectedProductControllers)
            {
                if (selectedProductController != null &&
                    selectedProductController.GetComponent<SmartClampController>() == null)
                {
                    selectedIsClamp = true;
                    break;
                }
            }

            if (!selectedIsClamp)
            {
                return false;
            }

            bool moved = false;
            HashSet<ProductController> visitedProducts = new HashSet<ProductController>();
            foreach (ProductController selectedProductController in selectedProductControllers)
            {
                if (selectedProductController == null || selectedProductController.GetComponent<SmartClampController>() != null)
                {
                    continue;
                }

                if (visitedProducts.Contains(selectedProductController))
                {
                    continue;
                }

                List<ProductController> componentProducts = new List<ProductController>();
                List<SmartClampController> componentControllers = new List<SmartClampController>();
                CollectConnectedAssembly(selectedProductController.transform, allControllers, componentProducts, componentControllers);
                if (componentControllers.Count == 0)
                {
                    continue;
                }

                for (int i = 0; i < componentProducts.Count; i++)
                {
                    ProductController componentProduct = componentProducts[i];
                    if (componentProduct != null)
                    {
                        visitedProducts.Add(componentProduct);
                    }
                }

                moved |= ApplyConnectedAssemblyRotation(componentProducts, componentControllers, selectedProductControllers, rotationCenter, yawDeltaDegrees);
            }

            return moved;
        }

        /// <summary>
        /// Rebuilds the list from the registry, pruning destroyed entries, and then from a scene
        /// scan; only enabled controllers are added, each once.
        /// </summary>
        private static void CollectAllActiveControllers(List<SmartClampController> controllers)
        {
            controllers.Clear();
            for (int i = ActiveControllers.Count - 1; i >= 0; i--)
            {
                SmartClampController controller = ActiveControllers[i];
                if (controller == null)
                {
                    ActiveControllers.RemoveAt(i);
                    continue;
                }

                TryAddActiveController(controllers, controller);
            }

            SmartClampController[] fallback = FindObjectsOfType<SmartClampController>(true);
            for (int i = 0; i < fallback.Length; i++)
            {
                TryAddActiveController(controllers, fallback[i]);
            }
        }

        private static void TryAddActiveController(List<SmartClampController> controllers, SmartClampController controller)
        {
            if (controller == null || !controller.isActiveAndEnabled || controllers.Contains(controller))
            {
                return;
            }

            controllers.Add(controller);
        }

        /// <summary>
        /// Breadth-first walk over product roots. A clamp whose wall, roof or clamp root is the
        /// current root joins the assembly and enqueues all three roots, so products chained
        /// through several clamps end up in one assembly. Each root is visited once.
        /// </summary>
        private static void CollectConnectedAssembly(
            Transform startRoot,
            List<SmartClampController> allControllers,
            List<ProductController> componentProducts,
            List<SmartClampController> componentControllers)
        {
            HashSet<Transform> visitedRoots = new HashSet<Transform>();
            Queue<Transform> pendingRoots = new Queue<Transform>();
            EnqueueRoot(startRoot, visitedRoots, pendingRoots);

            while (pendingRoots.Count > 0)
            {
                Transform root = pendingRoots.Dequeue();
                ProductController product = GetProductControllerForRoot(root);
                if (product != null && !componentProducts.Contains(product))
                {
                    componentProducts.Add(product);
                }

                for (int i = 0; i < allControllers.Count; i++)
                {
                    SmartClampController controller = allControllers[i];
                    if (controller == null)
                    {
                        continue;
                    }

                    Transform wallRoot = GetSurfaceRoot(controller.wallSurface);
                    Transform roofRoot = GetSurfaceRoot(controller.roofSurface);
                    Transform clampRoot = controller.rootToMove != null ? controller.rootToMove : controller.transform;
                    if (wallRoot != root && roofRoot != root && clampRoot != root)
                    {
                        continue;
                    }

                    if (!componentControllers.Contains(controller))
                    {
                        componentControllers.Add(controller);
                    }

                    EnqueueRoot(wallRoot, visitedRoots, pendingRoots);
                    EnqueueRoot(roofRoot, visitedRoots, pendingRoots);
                    EnqueueRoot(clampRoot, visitedRoots, pendingRoots);
                }
            }
        }

        /// <summary>
        /// HashSet.Add returns false for a root already seen, which is what stops the walk from
        /// looping.
        /// </summary>
        private static void EnqueueRoot(Transform root, HashSet<Transform> visitedRoots, Queue<Transform> pendingRoots)
        {
            if (root == null || !visitedRoots.Add(root))
            {
                return;
            }

            pendingRoots.Enqueue(root);
        }

        /// <summary>
        /// Uses the root's own ProductController, or else the nearest one above it.
        /// </summary>
        private static ProductController GetProductControllerForRoot(Transform root)
        {
            if (root == null)
            {
                return null;
            }

            ProductController product = root.GetComponent<ProductController>();
            return product != null ? product : root.GetComponentInParent<ProductController>();
        }

        /// <summary>
        /// Reads RoofGraphControllers, so it is only meaningful while a roof graph solve is still
        /// holding that list.
        /// </summary>
        private static bool ValidateRoofGraphFloorSafety(Transform roofRoot, out string failureReason)
        {
            if (!ValidateProductRootFloorSafety(roofRoot, "roof root", out failureReason, false))
            {
                return false;
            }

            for (int i = 0; i < RoofGraphControllers.Count; i++)
            {
                SmartClampController controller = RoofGraphControllers[i];
                if (!ValidateControllerFloorSafety(controller, out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Connected-assembly products all get the 0.75 m bounds allowance.
        /// </summary>
        private static bool ValidateConnectedProductsFloorSafety(List<ProductController> products, out string failureReason)
        {
            failureReason = string.Empty;
            for (int i = 0; i < products.Count; i++)
            {
                if (!ValidateProductFloorSafety(products[i], "connected assembly product", out failureReason, true))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks one clamp: its root product strictly against the floor, its wall product with the
        /// ELB allowance, its roof product strictly, and both current edge poses above the floor. A
        /// null controller passes.
        /// </summary>
        private static bool ValidateControllerFloorSafety(SmartClampController controller, out string failureReason)
        {
            failureReason = string.Empty;
            if (controller == null)
            {
                return true;
            }

            Transform clampRoot = controller.rootToMove != null ? controller.rootToMove : controller.transform;
            if (!ValidateProductRootFloorSafety(clampRoot, "clamp root", out failureReason, false))
            {
                return false;
            }

            bool belowFloorAllowed = controller.wallSurface != null &&
                                     controller.wallSurface.kind == SmartClampSurfaceKind.ELB;
            if (!ValidateProductRootFloorSafety(GetSurfaceRoot(controller.wallSurface), "wall root", out failureReason, belowFloorAllowed) ||
                !ValidateProductRootFloorSafety(GetSurfaceRoot(controller.roofSurface), "roof root", out failureReason, false))
            {
                return false;
            }

            if (controller.wallSurface != null)
            {
                if (!controller.wallSurface.TryEvaluate(controller.wallNormalizedPosition, out SmartClampPose wallPose))
                {
                    failureReason = "wall surface became invalid during floor validation";
                    return false;
                }

                if (!ValidateSurfacePoseAboveFloor(wallPose, "wall", out failureReason))
                {
                    return false;
                }
            }

            if (controller.roofSurface != null)
            {
                if (!controller.roofSurface.TryEvaluate(controller.roofNormalizedPosition, out SmartClampPose roofPose))
                {
                    failureReason = "roof surface became invalid during floor validation";
                    return false;
                }

                if (!ValidateSurfacePoseAboveFloor(roofPose, "roof", out failureReason))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null root passes; otherwise the ProductController that owns it is checked.
        /// </summary>
        private static bool ValidateProductRootFloorSafety(Transform root, string label, out string failureReason, bool allowLegacyBoundsFloorAllowance = false)
        {
            failureReason = string.Empty;
            return root == null || ValidateProductFloorSafety(GetProductControllerForRoot(root), label, out failureReason, allowLegacyBoundsFloorAllowance);
        }

        /// <summary>
        /// Fails when the collider bounds minimum lies more than 1 mm below the allowed height: 0
        /// normally, -0.75 with the allowance. Example: a bounds minimum of -0.0015 fails without
        /// the allowance and passes with it. A product without a ProductController passes.
        /// </summary>
        private static bool ValidateProductFloorSafety(ProductController product, string label, out string failureReason, bool allowLegacyBoundsFloorAllowance)
        {
            failureReason = string.Empty;
            if (product == null)
            {
                return true;
            }

            Bounds bounds = product.ColliderBounds;
            float allowedMinY = allowLegacyBoundsFloorAllowance
                ? GetAllowedProductBoundsMinY()
                : FloorPlaneY;
            if (bounds.min.y < allowedMinY - FloorContactTolerance)
            {
                failureReason = string.Format(
                    "{0} {1} would go below its floor allowance (bounds min y {2:0.000}, allowed {3:0.000})",
                    label,
                    product.name,
                    bounds.min.y,
                    allowedMinY);
                return false;
            }

            return true;
        }

        private static float GetAllowedProductBoundsMinY()
        {
            return FloorPlaneY - ProductBoundsFloorAllowance;
        }

        /// <summary>
        /// The edge point, and each edge end marker that is present, must not be below the floor
        /// within tolerance.
        /// </summary>
        private static bool ValidateSurfacePoseAboveFloor(SmartClampPose pose, string label, out string failureReason)
        {
            failureReason = string.Empty;
            if (IsBelowFloor(pose.edgePoint))
            {
                failureReason = string.Format("{0} surface edge point would be below the floor (y {1:0.000})", label, pose.edgePoint.y);
                return false;
            }

            SmartClampSurfaceMetadata surface = pose.surface;
            if (surface != null)
            {
                if (surface.edgeStart != null && IsBelowFloor(surface.edgeStart.position))
                {
                    failureReason = string.Format("{0} surface start would be below the floor (y {1:0.000})", label, surface.edgeStart.position.y);
                    return false;
                }

                if (surface.edgeEnd != null && IsBelowFloor(surface.edgeEnd.position))
                {
                    failureReason = string.Format("{0} surface end would be below the floor (y {1:0.000})", label, surface.edgeEnd.position.y);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the unselected products of one assembly by worldOffset and validates every clamp
        /// in it. Selected products are not moved here; their snapshot subtracts worldOffset, so a
        /// rollback moves them back by that offset together with the rest. In both outcomes the
        /// clamps' linked snapshots are refreshed, so the change is not later read as a drag.
        /// </summary>
        private static bool ApplyConnectedAssemblyTranslation(
            List<ProductController> componentProducts,
            List<SmartClampController> componentControllers,
            HashSet<ProductController> selectedProductControllers,
            Vector3 worldOffset)
        {
            List<AssemblyProductSnapshot> snapshots = new List<AssemblyProductSnapshot>();
            for (int i = 0; i < componentProducts.Count; i++)
            {
                ProductController product = componentProducts[i];
                if (product == null)
                {
                    continue;
                }

                bool isSelected = selectedProductControllers.Contains(product);
                snapshots.Add(new AssemblyProductSnapshot
                {
                    product = product,
                    position = isSelected ? product.transform.position - worldOffset : product.transform.position,
                    rotation = product.transform.rotation
                });

                if (!isSelected)
                {
                    product.transform.position += worldOffset;
                }
            }

            if (!ValidateConnectedAssembly(componentProducts, componentControllers, out string failureReason))
            {
                RestoreAssemblySnapshots(snapshots);
                CaptureConnectedAssemblySnapshots(componentControllers);
                Debug.LogWarning("[SmartClamp] Connected assembly move rejected: " + failureReason);
                return false;
            }

            CaptureConnectedAssemblySnapshots(componentControllers);
            return true;
        }

        /// <summary>
        /// Yaws the unselected products of one assembly about rotationCenter and validates. A
        /// selected product's snapshot is its current pose rotated back by the inverse yaw about
        /// the same center, so a rollback undoes that rotation for it as well.
        /// </summary>
        private static bool ApplyConnectedAssemblyRotation(
            List<ProductController> componentProducts,
            List<SmartClampController> componentControllers,
            HashSet<ProductController> selectedProductControllers,
            Vector3 rotationCenter,
            float yawDeltaDegrees)
        {
            Quaternion yawRotation = Quaternion.AngleAxis(yawDeltaDegrees, Vector3.up);
            Quaternion rootYawDelta = Quaternion.Inverse(yawRotation);
            List<AssemblyProductSnapshot> snapshots = new List<AssemblyProductSnapshot>();
            for (int i = 0; i < componentProducts.Count; i++)
            {
                ProductController product = componentProducts[i];
                if (product == null)
                {
                    continue;
                }

                bool isSelected = selectedProductControllers.Contains(product);
                snapshots.Add(new AssemblyProductSnapshot
                {
                    product = product,
                    position = isSelected ? rotationCenter + rootYawDelta * (product.transform.position - rotationCenter) : product.transform.position,
                    rotation = isSelected ? rootYawDelta * product.transform.rotation : product.transform.rotation
                });

                if (!isSelected)
                {
                    product.transform.RotateAround(rotationCenter, Vector3.up, yawDeltaDegrees);
                }
            }

            if (!ValidateConnectedAssembly(componentProducts, componentControllers, out string failureReason))
            {
                RestoreAssemblySnapshots(snapshots);
                CaptureConnectedAssemblySnapshots(componentControllers);
                Debug.LogWarning("[SmartClamp] Connected assembly rotation rejected: " + failureReason);
                return false;
            }

            CaptureConnectedAssemblySnapshots(componentControllers);
            return true;
        }

        /// <summary>
        /// Floor safety of the products comes first, then each clamp's floor safety and, where a
        /// roof is linked, its roof residual.
        /// </summary>
        private static bool ValidateConnectedAssembly(List<ProductController> componentProducts, List<SmartClampController> componentControllers, out string failureReason)
        {
            failureReason = string.Empty;
            if (!ValidateConnectedProductsFloorSafety(componentProducts, out failureReason))
            {
                return false;
            }

            for (int i = 0; i < componentControllers.Count; i++)
            {
                SmartClampController controller = componentControllers[i];
                if (controller == null)
                {
                    continue;
                }

                if (!ValidateControllerFloorSafety(controller, out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }

                if (controller.roofSurface != null && !controller.ValidateCurrentRoofConstraint(out failureReason))
                {
                    failureReason = controller.name + ": " + failureReason;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Restores the world pose of every snapshotted product that still exists.
        /// </summary>
        private static void RestoreAssemblySnapshots(List<AssemblyProductSnapshot> snapshots)
        {
            for (int i = 0; i < snapshots.Count; i++)
            {
                AssemblyProductSnapshot snapshot = snapshots[i];
                if (snapshot.product != null)
                {
                    snapshot.product.transform.SetPositionAndRotation(snapshot.position, snapshot.rotation);
                }
            }
        }

        /// <summary>
        /// Takes new linked snapshots for every clamp in the assembly, so the next refresh starts
        /// from the current roots.
        /// </summary>
        private static void CaptureConnectedAssemblySnapshots(List<SmartClampController> componentControllers)
        {
            for (int i = 0; i < componentControllers.Count; i++)
            {
                SmartClampController controller = componentControllers[i];
                if (controller != null)
                {
                    controller.CaptureLinkedRootSnapshot();
                }
            }
        }

        /// <summary>
        /// Largest of 5 cm, 1% of the thicker attached surface, and the larger wall grip clearance
        /// of the two calibrations. Example: a 0.02 m roof and a 0.04 m wall give 0.0004 and the
        /// clearances give 0.0015, so 0.05 m is returned; thickness only decides it above 5 m.
        /// </summary>
        private float GetConstraintResidualTolerance()
        {
            float roofThickness = roofSurface != null ? roofSurface.thickness : 0f;
            float wallThickness = wallSurface != null ? wallSurface.thickness : 0f;
            float surfaceTolerance = Mathf.Max(roofThickness, wallThickness) * 0.01f;
            float calibrationTolerance = Mathf.Max(
                egfSeatingCalibration != null ? egfSeatingCalibration.wallGripFaceClearance : 0f,
                elbSeatingCalibration != null ? elbSeatingCalibration.wallGripFaceClearance : 0f);
            return Mathf.Max(ConstraintResidualToleranceFloor, surfaceTolerance, calibrationTolerance);
        }

        /// <summary>
        /// Product pose to return to when an assembly move or rotation is rejected.
        /// </summary>
        private struct AssemblyProductSnapshot
        {
            public ProductController product;
            public Vector3 position;
            public Quaternion rotation;
        }

        /// <summary>
        /// Everything RestoreClampAttachmentSnapshot needs to put one clamp back exactly.
        /// </summary>
        private struct ClampAttachmentSnapshot
        {
            public SmartClampSurfaceMetadata wallSurface;
            public SmartClampSurfaceMetadata roofSurface;
            public float wallNormalizedPosition;
            public float roofNormalizedPosition;
            public SmartClampVariantId activeVariantId;
            public bool hasLinkedRootSnapshot;
            public Vector3 lastLinkedWallRootPosition;
            public Quaternion lastLinkedWallRootRotation;
            public Vector3 lastLinkedClampRootPosition;
            public RootTransformSnapshot clampRoot;
        }

        /// <summary>
        /// Pairs a snapshot with its controller and root, so every clamp on a wall product can be
        /// restored together.
        /// </summary>
        private struct ControllerAttachmentSnapshot
        {
            public SmartClampController controller;
            public Transform clampRoot;
            public ClampAttachmentSnapshot attachment;
        }

        /// <summary>
        /// Which jaw face seating leans toward; it sets the sign of a grip bias or the face that
        /// clearance is measured from.
        /// </summary>
        public enum GripFaceBiasTarget
        {
            FixedFace,
            MovableFace
        }

        [Serializable]
        public class RoofSeatingCalibration
        {
            public SmartClampSurfaceKind roofKind;
            public float insertionOffset;
            public GripFaceBiasTarget gripFaceBiasTarget;
            public float gripFaceBias;
            public float wallUpOffset;
        }

        [Serializable]
        public class SmartClampSeatingCalibration
        {
            public SmartClampSurfaceKind kind;
            [Tooltip("Moves an outer metadata edge to the modeled profile center using surface thickness. 0.5 means edge -> center.")]
            public float wallProfileInsetScale = 0.5f;
            [Tooltip("Minimum visible clearance from the fixed wall grip face after seating.")]
            public float wallGripFaceClearance = 0.0015f;
            public GripFaceBiasTarget wallGripFaceBiasTarget = GripFaceBiasTarget.FixedFace;
            [Tooltip("Named correction along the wall outward normal after metadata-thickness inset.")]
            public float wallAdditionalInsertionOffset;
            [Tooltip("Named correction along surface up after marker/bounds-derived grip seating.")]
            public float wallAdditionalUpOffset;
            [Tooltip("Named roof edge-axis offset, replacing the old global roofSeatingAlongEdgeOffset.")]
            public float roofEdgeLateralOffset = 0.05f;
            [Tooltip("Named roof up offset, replacing the old global roofSeatingVerticalOffset.")]
            public float roofUpOffset;
            [Tooltip("When true, the insertion target seats the closest visible roof profile face instead of only the metadata edge marker.")]
            public bool seatVisibleRoofInsertionFace;
            /// <summary>
            /// Added to roofSeatingInsertionOffset, both for the plain insertion step and for the
            /// visible-face target.
            /// </summary>
            public float roofInsertionOffset;
            [Tooltip("When true, the roof profile center is seated to a measured visible roof-mouth center instead of the grip marker opening.")]
            public bool seatVisibleRoofGripMouthCenter;
            [Tooltip("Visible roof-mouth center measured from the active roof socket along the roof grip axis.")]
            public float roofVisibleGripMouthCenterOffset;
            /// <summary>
            /// Bias from the middle of the roof grip span: toward the movable face for MovableFace,
            /// toward the fixed face otherwise.
            /// </summary>
            public GripFaceBiasTarget roofGripFaceBiasTarget;
            public float roofGripFaceBias;
            public string calibrationSource;
        }

        /// <summary>
        /// One clamp's contribution to a roof graph solve.
        /// </summary>
        private struct RoofSolveSample
        {
            public SmartClampController controller;
            public SmartClampPose wallPose;
            public SmartClampPose roofPose;
            public Quaternion rotationDelta;
        }

        /// <summary>
        /// World pose of a product or clamp root for rollback.
        /// </summary>
        private struct RootTransformSnapshot
        {
            public Vector3 position;
            public Quaternion rotation;
        }


        /// <summary>
        /// Returns the active variant's wall socket position; without a socket it reports the
        /// controller's own position and returns false.
        /// </summary>
        public bool TryGetWallSocketWorld(out Vector3 world)
        {
            VariantBinding active = GetActiveVariant();
            if (active != null && active.wallSocket != null)
            {
                world = active.wallSocket.position;
                return true;
            }

            world = transform != null ? transform.position : Vector3.zero;
            return false;
        }

        /// <summary>
        /// Same for the roof socket.
        /// </summary>
        public bool TryGetRoofSocketWorld(out Vector3 world)
        {
            VariantBinding active = GetActiveVariant();
            if (active != null && active.roofSocket != null)
            {
                world = active.roofSocket.position;
                return true;
            }

            world = transform != null ? transform.position : Vector3.zero;
            return false;
        }

        /// <summary>
        /// A wall is usable only if its role is Wall, it is clampable, and its kind passes
        /// IsWallCompatible.
        /// </summary>
        public bool IsWallSurfaceCompatible(SmartClampSurfaceMetadata surface)
        {
            return surface != null &&
                   surface.role == SmartClampSurfaceRole.Wall &&
                   surface.clampable &&
                   IsWallCompatible(surface.kind);
        }

        /// <summary>
        /// Roof compatibility depends on the current wall kind, so without a wall every roof is
        /// rejected.
        /// </summary>
        public bool IsRoofSurfaceCompatible(SmartClampSurfaceMetadata surface)
        {
            if (surface == null ||
                surface.role != SmartClampSurfaceRole.Roof ||
                !surface.clampable ||
                wallSurface == null)
            {
                return false;
            }

            return IsRoofCompatible(wallSurface.kind, surface.kind);
        }

        /// <summary>
        /// Horizontal move axis expressed in rootToMove's local space, flattened and normalized; it
        /// falls back to local right when the flattened local axis is degenerate.
        /// </summary>
        public bool TryGetHorizontalMoveAxis(out Vector3 localAxis)
        {
            localAxis = Vector3.right;

            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            if (rootToMove == null || !TryGetHorizontalMoveWorldAxis(out Vector3 worldAxis))
            {
                return false;
            }

            localAxis = rootToMove.InverseTransformDirection(worldAxis);
            localAxis.y = 0f;
            if (localAxis.sqrMagnitude <= DirectionEpsilon)
            {
                localAxis = Vector3.right;
            }

            localAxis.Normalize();
            return localAxis.sqrMagnitude > DirectionEpsilon;
        }

        /// <summary>
        /// Constrains a requested world drag of the clamp. FollowLocked blocks it, an unattached
        /// clamp is only kept above the floor, and an attached clamp moves only along the wall edge
        /// axis, optionally limited to the edge.
        /// </summary>
        public bool TryConstrainWorldMoveOffset(Vector3 requestedOffset, out Vector3 constrainedOffset)
        {
            constrainedOffset = requestedOffset;
            if (dragInfluenceMode == SmartClampDragInfluenceMode.FollowLocked)
            {
                constrainedOffset = Vector3.zero;
                return true;
            }

            if (wallSurface == null)
            {
                return TryConstrainRootMoveAboveFloor(requestedOffset, out constrainedOffset);
            }

            if (!TryGetHorizontalMoveWorldAxis(out Vector3 axis))
            {
                return false;
            }

            constrainedOffset = Vector3.Project(requestedOffset, axis);
            if (limitHorizontalMoveToWallEdge)
            {
                constrainedOffset = ClampMoveOffsetToWallEdge(constrainedOffset, axis);
            }

            return true;
        }

        /// <summary>
        /// Limits an offset along the wall axis so that the anchor, plus the rendered footprint
        /// when enabled, stays within the wall edge. The edge length, inset and footprint go to
        /// SmartClampMath, which returns the allowed range of anchor positions measured from
        /// edgeStart.
        /// </summary>
        private Vector3 ClampMoveOffsetToWallEdge(Vector3 projectedOffset, Vector3 worldAxis)
        {
            if (wallSurface == null || wallSurface.edgeStart == null || wallSurface.edgeEnd == null)
            {
                return projectedOffset;
            }

            VariantBinding active = GetActiveVariant();
            // The anchor is the clip point, then the active wall socket, then the controller's own
            // transform.
            Transform anchor = wallClipPoint != null
                ? wallClipPoint
                : active != null && active.wallSocket != null
                    ? active.wallSocket
                    : transform;
            if (anchor == null)
            {
                return projectedOffset;
            }

            Vector3 edgeStart = wallSurface.edgeStart.position;
            Vector3 edgeVector = wallSurface.edgeEnd.position - edgeStart;
            if (edgeVector.sqrMagnitude <= DirectionEpsilon || worldAxis.sqrMagnitude <= DirectionEpsilon)
            {
                return projectedOffset;
            }

            Vector3 axis = worldAxis.normalized;
            // The axis is flipped to run from edgeStart toward edgeEnd, so projections measured
            // from edgeStart grow along it.
            if (Vector3.Dot(edgeVector, axis) < 0f)
            {
                axis = -axis;
            }

            float rawEdgeLength = Vector3.Dot(edgeVector, axis);
            if (rawEdgeLength <= DirectionEpsilon)
            {
                return projectedOffset;
            }

            float renderedMin = 0f;
            float renderedMax = 0f;
            // The footprint is measured from the anchor, so the limits describe how far the
            // visible model reaches on each side of it.
            bool hasRenderedBounds = keepRenderedBoundsInsideWallEdge &&
                                     TryGetActiveRenderedFootprintAlongAxis(axis, anchor.position, out renderedMin, out renderedMax);
            if (!hasRenderedBounds)
            {
                renderedMin = 0f;
                renderedMax = 0f;
            }

            SmartClampMath.ComputeAxisBoundsAlongEdge(
                rawEdgeLength,
                horizontalEdgeInset,
                hasRenderedBounds,
                renderedMin,
                renderedMax,
                out float minAnchorProjection,
                out float maxAnchorProjection);
            return SmartClampMath.ClampOffsetAlongAxis(
                anchor.position,
                edgeStart,
                axis,
                projectedOffset,
                minAnchorProjection,
                maxAnchorProjection);
        }

        /// <summary>
        /// Extent of the active variant's enabled, active, non-particle renderers along the axis,
        /// relative to origin; false when no such renderer exists.
        /// </summary>
        private bool TryGetActiveRenderedFootprintAlongAxis(Vector3 axis, Vector3 origin, out float min, out float max)
        {
            min = 0f;
            max = 0f;
            VariantBinding active = GetActiveVariant();
            if (active == null || active.root == null)
            {
                return false;
            }

            bool hasBounds = false;
            Renderer[] renderers = GetCachedVariantRenderers(active.root);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy || renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                GetRendererFootprintAlongAxis(renderer, axis, origin, out float rendererMin, out float rendererMax);
                if (!hasBounds)
                {
                    min = rendererMin;
                    max = rendererMax;
                    hasBounds = true;
                    continue;
                }

                min = Mathf.Min(min, rendererMin);
                max = Mathf.Max(max, rendererMax);
            }

            return hasBounds;
        }

        /// <summary>
        /// Uses the mesh's local bounds transformed corner by corner when there is a MeshFilter,
        /// which fits rotated meshes more tightly than the world box. Otherwise it projects the
        /// world box, whose half-width along a unit axis is the sum of |component|×extent; axis
        /// (0.6,0,0.8) with extents (1,1,2) gives 0.6+1.6 = 2.2.
        /// </summary>
        private static void GetRendererFootprintAlongAxis(Renderer renderer, Vector3 axis, Vector3 origin, out float min, out float max)
        {
            MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                Bounds worldBounds = renderer.bounds;
                Vector3 extents = worldBounds.extents;
                float center = Vector3.Dot(worldBounds.center - origin, axis);
                float radius = Mathf.Abs(axis.x) * extents.x +
                               Mathf.Abs(axis.y) * extents.y +
                               Mathf.Abs(axis.z) * extents.z;
                min = center - radius;
                max = center + radius;
                return;
            }

            Bounds localBounds = meshFilter.sharedMesh.bounds;
            GetLocalBoundsFootprintAlongAxis(meshFilter.transform, localBounds, axis, origin, out min, out max);
        }

        /// <summary>
        /// Projects all eight corners of the local box into world space and keeps the lowest and
        /// highest projections.
        /// </summary>
        private static void GetLocalBoundsFootprintAlongAxis(Transform boundsTransform, Bounds localBounds, Vector3 axis, Vector3 origin, out float min, out float max)
        {
            Vector3 center = localBounds.center;
            Vector3 extents = localBounds.extents;
            min = float.MaxValue;
            max = float.MinValue;
            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 localPoint = center + Vector3.Scale(
                            extents,
                            new Vector3(x, y, z));
                        Vector3 worldPoint = boundsTransform.TransformPoint(localPoint);
                        float projection = Vector3.Dot(worldPoint - origin, axis);
                        min = Mathf.Min(min, projection);
                        max = Mathf.Max(max, projection);
                    }
                }
            }
        }

        /// <summary>
        /// A null entry in the cache is treated as missing and filled again.
        /// </summary>
        private Renderer[] GetCachedVariantRenderers(GameObject variantRoot)
        {
            if (variantRoot == null)
            {
                return EmptyRenderers;
            }

            if (!renderersByVariantRoot.TryGetValue(variantRoot, out Renderer[] renderers) || renderers == null)
            {
                renderers = variantRoot.GetComponentsInChildren<Renderer>(true);
                renderersByVariantRoot[variantRoot] = renderers;
            }

            return renderers;
        }

        /// <summary>
        /// Prefers the wall edge direction, then the active variant's wall axis right vector; the
        /// result is flattened and normalized, and it fails when both are vertical or missing.
        /// </summary>
        private bool TryGetHorizontalMoveWorldAxis(out Vector3 worldAxis)
        {
            worldAxis = Vector3.zero;
            if (wallSurface != null && wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose wallPose))
            {
                worldAxis = wallPose.edgeDirection;
            }

            if (worldAxis.sqrMagnitude <= DirectionEpsilon)
            {
                VariantBinding active = GetActiveVariant();
                if (active != null && active.wallAxis != null)
                {
                    worldAxis = active.wallAxis.right;
                }
            }

            worldAxis.y = 0f;
            if (worldAxis.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            worldAxis.Normalize();
            return true;
        }

        /// <summary>
        /// The order matters here. The unattached rotation is recorded before anything rotates the
        /// root, and markers are resolved and ELB corrections applied before the first variant
        /// activation. An unknown saved variant id falls back to the first variant.
        /// </summary>
        private void Awake()
        {
            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            if (freeHeightPivot == null)
            {
                Transform heightPivot = transform.Find("Height Pivot");
                if (heightPivot != null)
                {
                    freeHeightPivot = heightPivot;
                }
            }

            RecordUnattachedRotation();
            ResolveVariantMarkers();
            ApplyVariantGeometryCorrections();
            if (!HasVariant(activeVariantId) && variants != null && variants.Length > 0)
            {
                activeVariantId = variants[0].variantId;
            }

            SetActiveVariant(activeVariantId);
        }

        /// <summary>
        /// Adds this controller to the registry at most once.
        /// </summary>
        private void OnEnable()
        {
            if (!ActiveControllers.Contains(this))
            {
                ActiveControllers.Add(this);
            }
        }

        private void OnDisable()
        {
            ActiveControllers.Remove(this);
        }

        private void OnDestroy()
        {
            ActiveControllers.Remove(this);
        }

        /// <summary>
        /// Seats the clamp again after everything else has moved this frame, when maintaining the
        /// pose is enabled.
        /// </summary>
        private void LateUpdate()
        {
            if (!maintainAttachmentPose)
            {
                return;
            }

            RefreshCurrentAttachment();
        }

        /// <summary>
        /// Keeps the current wall if the clip point still projects onto its top within range.
        /// Otherwise it detaches (when allowNewTarget is false) or attaches to the nearest
        /// compatible wall in range. A root already below the floor is recovered first, and the
        /// call then fails.
        /// </summary>
        public bool ApplyToClosestWall(bool allowNewTarget)
        {
            if (wallClipPoint == null)
            {
                wallClipPoint = transform;
            }

            if (IsClampRootUnsafelyBelowFloor())
            {
                RecoverRootFromBelowFloor();
                return false;
            }

            if (wallSurface != null &&
                IsWallCompatible(wallSurface.kind) &&
                wallSurface.TryProject(wallClipPoint.position, out SmartClampPose currentPose, true) &&
                currentPose.sqrDistance <= maxWallAttachDistance * maxWallAttachDistance)
            {
                // Re-projecting lets the clamp follow its clip point along the same wall.
                return ApplyWallPose(currentPose);
            }

            if (!allowNewTarget)
            {
                ClearWallAttachment();
                return false;
            }

            if (!TryFindClosestSurface(
                    SmartClampSurfaceRole.Wall,
                    null,
                    wallClipPoint.position,
                    maxWallAttachDistance,
                    out SmartClampPose bestPose))
            {
                // With no wall in range the clamp detaches; the method returns whether anything
                // was attached before.
                return ClearWallAttachment();
            }

            if (!ApplyWallPose(bestPose))
            {
                return false;
            }

            // A new or refreshed wall starts with a clean fixed-roof failure count.
            ResetFixedRoofReanchorFailureCount();
            return true;
        }

        /// <summary>
        /// Same pattern for the roof: keep the current roof if the roof socket is still within
        /// range of it, otherwise optionally link the nearest compatible roof. A roof pose below
        /// the floor drops the link. The roof product is not moved here.
        /// </summary>
        public bool TryConnectClosestRoof(bool allowNewTarget)
        {
            if (wallSurface == null)
            {
                return false;
            }

            VariantBinding active = GetActiveVariant();
            Transform roofPoint = active != null && active.roofSocket != null
                ? active.roofSocket
                : transform;

            if (roofSurface != null &&
                roofSurface.TryProject(roofPoint.position, out SmartClampPose currentPose, false) &&
                currentPose.sqrDistance <= maxRoofAttachDistance * maxRoofAttachDistance &&
                IsRoofCompatible(wallSurface.kind, roofSurface.kind))
            {
                if (!ValidateSurfacePoseAboveFloor(currentPose, "roof", out _))
                {
                    roofSurface = null;
                    ResetFixedRoofReanchorFailureCount();
                    return false;
                }

                ApplyRoofPose(currentPose);
                ResetFixedRoofReanchorFailureCount();
                return true;
            }

            if (!allowNewTarget)
            {
                return false;
            }

            if (!TryFindClosestSurface(
                    SmartClampSurfaceRole.Roof,
                    wallSurface.kind,
                    roofPoint.position,
                    maxRoofAttachDistance,
                    out SmartClampPose rawBestPose))
            {
                roofSurface = null;
                ResetFixedRoofReanchorFailureCount();
                return false;
            }

            if (!ValidateSurfacePoseAboveFloor(rawBestPose, "roof", out _))
            {
                roofSurface = null;
                ResetFixedRoofReanchorFailureCount();
                return false;
            }

            ApplyRoofPose(rawBestPose);
            ResetFixedRoofReanchorFailureCount();
            return true;
        }

        /// <summary>
        /// Detaches only the roof-side clamp. The wall attachment stays as it is and the clamp
        /// switches to its wall-only variant.
        /// </summary>
        public void DisconnectRoof()
        {
            roofSurface = null;
            // The linked snapshot needs both surfaces, so it is cleared together with the roof.
            hasLinkedRootSnapshot = false;
            ResetFixedRoofReanchorFailureCount();

            if (wallSurface != null)
            {
                SetActiveVariant(GetWallOnlyVariant(wallSurface.kind));
                ApplyJawFit();
            }

            // Stops suppressing the roof product now that it is no longer attached.
            ReconcileSurfaceStackingSuppression();
        }

        /// <summary>
        /// Detaches both clamp ends while leaving this controller in unattached free-height mode.
        /// </summary>
        public bool DisconnectWall()
        {
            return ClearWallAttachment();
        }

        /// <summary>
        /// Attaches this clamp to the selected wall surface at the given hit point. This intentionally
        /// does not call TryFindClosestSurface or allow the clamp to jump to a different surface.
        /// </summary>
        public bool AttachToWallSurface(SmartClampSurfaceMetadata surface, Vector3 worldHitPoint)
        {
            if (IsClampRootUnsafelyBelowFloor())
            {
                RecoverRootFromBelowFloor();
                return false;
            }

            if (!IsWallSurfaceCompatible(surface))
            {
                return false;
            }

            if (surface.edgeStart == null || surface.edgeEnd == null)
            {
                return false;
            }

            Vector3 edgeStart = surface.edgeStart.position;
            Vector3 edgeVector = surface.edgeEnd.position - edgeStart;
            float edgeLengthSq = edgeVector.sqrMagnitude;
            if (edgeLengthSq <= DirectionEpsilon)
            {
                return false;
            }

            // The hit is projected onto the edge and clamped to it, so a hit past edgeEnd seats at
            // 1 and one before edgeStart at 0.
            float normalizedPosition = Mathf.Clamp01(Vector3.Dot(worldHitPoint - edgeStart, edgeVector) / edgeLengthSq);
            if (!surface.TryEvaluate(normalizedPosition, out SmartClampPose pose))
            {
                return false;
            }

            if (!ApplyWallPose(pose))
            {
                return false;
            }

            ResetFixedRoofReanchorFailureCount();
            return true;
        }

        /// <summary>
        /// Links the selected roof surface to this clamp at the position nearest the hit point.
        /// </summary>
        public bool AttachRoofToClamp(SmartClampSurfaceMetadata targetRoofSurface, Vector3 worldHitPoint)
        {
            if (!IsRoofSurfaceCompatible(targetRoofSurface))
            {
                return false;
            }

            if (targetRoofSurface.edgeStart == null || targetRoofSurface.edgeEnd == null)
            {
                return false;
            }

            if (wallSurface == null || !wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose wallPose))
            {
                return false;
            }

            // The roof pose and the roof product must both be above the floor before any solve is
            // attempted.
            if (!TryEvaluateRoofPoseAtHit(targetRoofSurface, worldHitPoint, out SmartClampPose rawPose) ||
                !ValidateSurfacePoseAboveFloor(rawPose, "roof", out _) ||
                !ValidateProductRootFloorSafety(GetSurfaceRoot(targetRoofSurface), "roof root", out _, false))
            {
                return false;
            }

            // A roof already held by another clamp stays fixed, and this clamp or its wall product
            // moves to meet it instead.
            if (IsRoofRootLinkedByAnotherClamp(targetRoofSurface))
            {
                bool solvedFixedRoof = AttachRoofByMovingClampToFixedRoof(targetRoofSurface, rawPose, wallPose);
                ResetFixedRoofReanchorFailureCount();
                return solvedFixedRoof;
            }

            // The roof is set before ApplyWallPose so that the wall-and-roof variant is activated
            // and the graph solve sees this clamp.
            roofSurface = targetRoofSurface;
            roofNormalizedPosition = rawPose.normalizedPosition;
            if (!ApplyWallPose(wallPose))
            {
                roofSurface = null;
                return false;
            }

            // Forcing the move makes the roof product rotate and shift to seat this clamp, even in
            // ClampOnly mode.
            if (TrySolveLinkedRoofGraph(wallPose, true, out string connectFailureReason))
            {
                ResetFixedRoofReanchorFailureCount();
                CaptureLinkedRootSnapshot();
                return true;
            }

            Debug.LogWarning("[SmartClamp] Roof link rejected for " + name + ": " + connectFailureReason, this);
            roofSurface = null;
            hasLinkedRootSnapshot = false;
            ResetFixedRoofReanchorFailureCount();
            // If the wall can no longer be applied after the failed link, the clamp is detached
            // completely.
            if (!ApplyWallPose(wallPose))
            {
                ClearWallAttachment();
            }

            return false;
        }

        /// <summary>
        /// RecordUnattachedRotation only acts the first time, so this keeps the earliest recorded
        /// rotation; the clamp is then seated again with the new facing.
        /// </summary>
        public void SetFacing(SmartClampFacing newFacing)
        {
            RecordUnattachedRotation();
            facing = newFacing;
            ResetRotationForCurrentAttachment();
        }

        public void SetDragInfluenceMode(SmartClampDragInfluenceMode mode)
        {
            if (dragInfluenceMode == mode)
            {
                return;
            }

            // Snapshots the roots, so motion that happened before the change is not applied under
            // the new mode.
            dragInfluenceMode = mode;
            CaptureLinkedRootSnapshot();
        }

        public void SetWallOnlyMovement(bool enabled)
        {
            if (wallOnlyMovement == enabled)
            {
                return;
            }

            wallOnlyMovement = enabled;
            CaptureLinkedRootSnapshot();
        }

        /// <summary>
        /// Overload without the wall-only flag; it restores with wallOnlyMovement false.
        /// </summary>
        public bool RestoreState(
            bool enabled,
            SmartClampSurfaceKind wallKind,
            SmartClampSurfaceKind roofKind,
            float normalizedWallPosition,
            float normalizedRoofPosition,
            bool roofConnected,
            SmartClampFacing restoredFacing = SmartClampFacing.Front,
            string wallSceneProductId = null,
            string roofSceneProductId = null,
            string wallSurfaceId = null,
            string roofSurfaceId = null,
            SmartClampDragInfluenceMode restoredDragInfluenceMode = SmartClampDragInfluenceMode.ClampOnly)
        {
            return RestoreState(
                enabled,
                wallKind,
                roofKind,
                normalizedWallPosition,
                normalizedRoofPosition,
                roofConnected,
                restoredFacing,
                wallSceneProductId,
                roofSceneProductId,
                wallSurfaceId,
                roofSurfaceId,
                restoredDragInfluenceMode,
                false);
        }

        /// <summary>
        /// Rebuilds an attachment from saved values: it finds the wall by ids or by kind and
        /// parameter, applies it, then finds and solves the roof, trying the opposite facing on
        /// failure. The return value reports whether a wall ended up attached. A roof that cannot
        /// be restored is dropped while the wall stays.
        /// </summary>
        public bool RestoreState(
            bool enabled,
            SmartClampSurfaceKind wallKind,
            SmartClampSurfaceKind roofKind,
            float normalizedWallPosition,
            float normalizedRoofPosition,
            bool roofConnected,
            SmartClampFacing restoredFacing = SmartClampFacing.Front,
            string wallSceneProductId = null,
            string roofSceneProductId = null,
            string wallSurfaceId = null,
            string roofSurfaceId = null,
            SmartClampDragInfluenceMode restoredDragInfluenceMode = SmartClampDragInfluenceMode.ClampOnly,
            bool restoredWallOnlyMovement = false)
        {
            ResetFixedRoofReanchorFailureCount();
            // The facing and roof from before the restore are kept, for the fixed-roof facing
            // choice below.
            SmartClampFacing originalFacing = facing;
            SmartClampSurfaceMetadata originalRoofSurface = roofSurface;
            facing = restoredFacing;
            dragInfluenceMode = restoredDragInfluenceMode;
            wallOnlyMovement = restoredWallOnlyMovement;
            // A disabled saved state only detaches the clamp and still counts as success.
            if (!enabled)
            {
                ClearWallAttachment();
                return true;
            }

            if (IsClampRootUnsafelyBelowFloor())
            {
                RecoverRootFromBelowFloor();
                return false;
            }

            wallNormalizedPosition = Mathf.Clamp01(normalizedWallPosition);
            roofNormalizedPosition = Mathf.Clamp01(normalizedRoofPosition);
            // When a scene product id or a surface id was saved, only the surface it names is
            // accepted. The search by kind and parameter alone runs only when neither id was
            // saved.
            bool usedIdentity = !string.IsNullOrEmpty(wallSceneProductId);
            bool usedSurfaceId = !string.IsNullOrEmpty(wallSurfaceId);
            if (TryFindSurfaceAtPosition(
                    SmartClampSurfaceRole.Wall,
                    wallKind,
                    wallNormalizedPosition,
                    wallSceneProductId,
                    usedIdentity,
                    wallSurfaceId,
                    usedSurfaceId,
                    out SmartClampPose restoredWallPose) ||
                (!usedIdentity &&
                 !usedSurfaceId &&
                 TryFindSurfaceAtPosition(
                    SmartClampSurfaceRole.Wall,
                    wallKind,
                    wallNormalizedPosition,
                    out restoredWallPose)))
            {
                if (!ApplyWallPose(restoredWallPose))
                {
                    return false;
                }
            }
            else
            {
                ClearWallAttachment();
                return false;
            }

            if (roofConnected && wallSurface != null)
            {
                // The roof search tries the saved parameter on the named or matching roof first,
                // then the roof nearest the roof socket with the same filters, and finally, only
                // when no ids were saved, the nearest roof of the saved kind.
                usedIdentity = !string.IsNullOrEmpty(roofSceneProductId);
                usedSurfaceId = !string.IsNullOrEmpty(roofSurfaceId);
                if (TryFindSurfaceAtPosition(
                        SmartClampSurfaceRole.Roof,
                        roofKind,
                        roofNormalizedPosition,
                        roofSceneProductId,
                        usedIdentity,
                        roofSurfaceId,
                        usedSurfaceId,
                        out SmartClampPose restoredRoofPose) ||
                    TryFindClosestSurface(
                        SmartClampSurfaceRole.Roof,
                        wallSurface.kind,
                        GetActiveRoofQueryPosition(),
                        maxRoofAttachDistance,
                        out restoredRoofPose,
                        roofKind,
                        roofSceneProductId,
                        usedIdentity,
                        roofSurfaceId,
                        usedSurfaceId) ||
                    (!usedIdentity &&
                     !usedSurfaceId &&
                     TryFindClosestSurface(
                        SmartClampSurfaceRole.Roof,
                        wallSurface.kind,
                        GetActiveRoofQueryPosition(),
                        maxRoofAttachDistance,
                        out restoredRoofPose,
                        roofKind)))
                {
                    string roofRestoreFailureReason;
                    if (!ValidateSurfacePoseAboveFloor(restoredRoofPose, "roof", out roofRestoreFailureReason))
                    {
                        Debug.LogWarning("[SmartClamp] Restored roof link is unsatisfied for " + name + ": " + roofRestoreFailureReason, this);
                        roofSurface = null;
                        ResetFixedRoofReanchorFailureCount();
                        SetActiveVariant(GetCompatibleVariant(wallKind, roofKind));
                        return wallSurface != null;
                    }

                    // When the same roof is restored onto a link where another clamp already holds
                    // the roof, the facing the clamp had before the restore is tried first;
                    // otherwise the saved facing is used.
                    bool roofRootIsLinkedByAnotherClamp = IsRoofRootLinkedByAnotherClamp(restoredRoofPose.surface);
                    SmartClampFacing roofRestoreFacing = roofRootIsLinkedByAnotherClamp && restoredRoofPose.surface == originalRoofSurface
                        ? originalFacing
                        : restoredFacing;
                    bool restoredRoof = roofRootIsLinkedByAnotherClamp
                        ? TryRestoreFixedRoofPoseWithFacing(
                            restoredWallPose,
                            restoredRoofPose,
                            roofRestoreFacing,
                            out roofRestoreFailureReason)
                        : TryRestoreRoofPoseWithFacing(
                            restoredWallPose,
                            restoredRoofPose,
                            roofRestoreFacing,
                            out roofRestoreFailureReason);
                    if (!restoredRoof)
                    {
                        string initialFailure = roofRestoreFailureReason;
                        // The opposite facing is tried once, and its failure reason is logged next
                        // to the first one.
                        SmartClampFacing oppositeFacing = roofRestoreFacing == SmartClampFacing.Back
                            ? SmartClampFacing.Front
                            : SmartClampFacing.Back;
                        restoredRoof = roofRootIsLinkedByAnotherClamp
                            ? TryRestoreFixedRoofPoseWithFacing(
                                restoredWallPose,
                                restoredRoofPose,
                                oppositeFacing,
                                out roofRestoreFailureReason)
                            : TryRestoreRoofPoseWithFacing(
                                restoredWallPose,
                                restoredRoofPose,
                                oppositeFacing,
                                out roofRestoreFailureReason);
                        if (!restoredRoof)
                        {
                            Debug.LogWarning(
                                "[SmartClamp] Restored roof link is unsatisfied for " + name + ": " + initialFailure +
                                "; opposite facing: " + roofRestoreFailureReason,
                                this);
                            roofSurface = null;
                            ResetFixedRoofReanchorFailureCount();
                            // The variant falls back to the saved wall/roof pair when it is
                            // configured, otherwise to a wall-only variant.
                            SetActiveVariant(GetCompatibleVariant(wallKind, roofKind));
                            return wallSurface != null;
                        }
                    }

                    ResetFixedRoofReanchorFailureCount();
                    CaptureLinkedRootSnapshot();
                }
                else
                {
                    roofSurface = null;
                    ResetFixedRoofReanchorFailureCount();
                    SetActiveVariant(GetCompatibleVariant(wallKind, roofKind));
                }
            }

            return wallSurface != null;
        }

        /// <summary>
        /// Tries one facing on a roof that may be moved: it applies the wall and roof poses, then
        /// forces a roof graph solve. On failure the clamp, both roots and the facing are restored.
        /// </summary>
        private bool TryRestoreRoofPoseWithFacing(
            SmartClampPose wallPose,
            SmartClampPose roofPose,
            SmartClampFacing candidateFacing,
            out string failureReason)
        {
            failureReason = string.Empty;
            Transform clampRoot = GetClampRoot();
            Transform wallRoot = GetSurfaceRoot(wallPose.surface);
            Transform roofRoot = GetSurfaceRoot(roofPose.surface);
            ClampAttachmentSnapshot clampSnapshot = CaptureClampAttachmentSnapshot(clampRoot);
            RootTransformSnapshot wallRootSnapshot = CaptureRootTransformSnapshot(wallRoot);
            RootTransformSnapshot roofRootSnapshot = CaptureRootTransformSnapshot(roofRoot);
            SmartClampFacing originalFacing = facing;
            facing = candidateFacing;
            if (!ApplyWallPose(wallPose))
            {
                failureReason = "wall pose would violate floor safety";
                RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
                RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
                RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
                facing = originalFacing;
                return false;
            }

            ApplyRoofPose(roofPose);
            if (TrySolveLinkedRoofGraph(wallPose, true, out failureReason))
            {
                return true;
            }

            RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
            RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
            RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
            facing = originalFacing;
            return false;
        }

        /// <summary>
        /// Tries one facing on a roof that another clamp holds, asking the wall-assembly solve to
        /// prefer the smallest wall product motion. On failure the clamp, both roots and the facing
        /// are restored.
        /// </summary>
        private bool TryRestoreFixedRoofPoseWithFacing(
            SmartClampPose wallPose,
            SmartClampPose roofPose,
            SmartClampFacing candidateFacing,
            out string failureReason)
        {
            failureReason = string.Empty;
            Transform clampRoot = GetClampRoot();
            Transform wallRoot = GetSurfaceRoot(wallPose.surface);
            Transform roofRoot = GetSurfaceRoot(roofPose.surface);
            ClampAttachmentSnapshot clampSnapshot = CaptureClampAttachmentSnapshot(clampRoot);
            RootTransformSnapshot wallRootSnapshot = CaptureRootTransformSnapshot(wallRoot);
            RootTransformSnapshot roofRootSnapshot = CaptureRootTransformSnapshot(roofRoot);
            SmartClampFacing originalFacing = facing;
            facing = candidateFacing;
            if (!ApplyWallPose(wallPose))
            {
                failureReason = "wall pose would violate floor safety";
                RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
                RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
                RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
                facing = originalFacing;
                return false;
            }

            if (AttachRoofByMovingClampToFixedRoof(roofPose.surface, roofPose, wallPose, true))
            {
                return true;
            }

            failureReason = "fixed roof restore solve failed";
            RestoreClampAttachmentSnapshot(clampSnapshot, clampRoot);
            RestoreRootTransformSnapshot(wallRoot, wallRootSnapshot);
            RestoreRootTransformSnapshot(roofRoot, roofRootSnapshot);
            facing = originalFacing;
            return false;
        }

        /// <summary>
        /// Re-applies the default facing for the current wall attachment, or the default unattached
        /// rotation if no wall is attached.
        /// </summary>
        public bool ResetRotationForCurrentAttachment()
        {
            // With a wall, applying its pose again also re-aligns the rotation when alignment is
            // enabled.
            if (wallSurface != null && wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose pose))
            {
                return ApplyWallPose(pose);
            }

            ResetToUnattachedRotation();
            return false;
        }

        /// <summary>
        /// Seats the clamp on its wall again and then repairs the roof. The roof product is moved
        /// when the wall product was moved (and wall-only movement is off) or when this clamp, in
        /// DriveConnectedAssembly mode, was dragged; otherwise the roof stays and only the clamp's
        /// roof parameter is re-anchored. Returns false when nothing is attached or the wall pose
        /// fails.
        /// </summary>
        public bool RefreshCurrentAttachment()
        {
            if (wallSurface == null)
            {
                hasLinkedRootSnapshot = false;
                return false;
            }

            if (IsClampRootUnsafelyBelowFloor())
            {
                RecoverRootFromBelowFloor();
                return false;
            }

            if (!IsSurfaceUsable(wallSurface) || !wallSurface.TryEvaluate(wallNormalizedPosition, out SmartClampPose pose))
            {
                return ClearWallAttachment();
            }

            // Both movement tests run before ApplyWallPose, because seating moves rootToMove and
            // would hide the drag delta.
            bool linkedWallRootMoved = HasLinkedWallRootMoved();
            Vector3 linkedClampDelta = GetLinkedClampRootDelta();
            bool linkedClampMoved = linkedClampDelta.sqrMagnitude > LinkedRootMoveEpsilon * LinkedRootMoveEpsilon;
            if (!ApplyWallPose(pose))
            {
                return false;
            }

            // When only the clamp was dragged, the other clamps on the same roof first slide along
            // their walls by the same amount, so the roof solve below finds them where the drag
            // put them.
            if (!linkedWallRootMoved &&
                dragInfluenceMode == SmartClampDragInfluenceMode.DriveConnectedAssembly &&
                linkedClampMoved)
            {
                MoveLinkedClampRootsByWorldDelta(linkedClampDelta);
            }
            RefreshCurrentRoofAttachment(
                pose,
                (linkedWallRootMoved && !wallOnlyMovement) ||
                (dragInfluenceMode == SmartClampDragInfluenceMode.DriveConnectedAssembly && linkedClampMoved));
            // Snapshots after every refresh, so each frame's motion is counted only once.
            CaptureLinkedRootSnapshot();
            ReconcileSurfaceStackingSuppression();
            return true;
        }

        /// <summary>
        /// Reports the current attachment; without a wall, wallKind reads EGF, and without a roof,
        /// roofKind comes from the active variant. Returns whether a wall is attached.
        /// </summary>
        public bool TryGetState(
            out SmartClampSurfaceKind wallKind,
            out SmartClampSurfaceKind roofKind,
            out float normalizedWallPosition,
            out float normalizedRoofPosition,
            out bool roofConnected)
        {
            wallKind = wallSurface != null ? wallSurface.kind : SmartClampSurfaceKind.EGF;
            roofKind = roofSurface != null ? roofSurface.kind : SmartClampVariantUtility.GetRoofKind(activeVariantId);
            normalizedWallPosition = wallNormalizedPosition;
            normalizedRoofPosition = roofNormalizedPosition;
            roofConnected = roofSurface != null;
            return wallSurface != null;
        }

        public bool TryGetState(
            out SmartClampSurfaceKind wallKind,
            out SmartClampSurfaceKind roofKind,
            out float normalizedWallPosition,
            out float normalizedRoofPosition,
            out bool roofConnected,
            out SmartClampDragInfluenceMode influenceMode)
        {
            // Same, plus the drag influence mode.
            bool hasAttachment = TryGetState(
                out wallKind,
                out roofKind,
                out normalizedWallPosition,
                out normalizedRoofPosition,
                out roofConnected);
            influenceMode = dragInfluenceMode;
            return hasAttachment;
        }

        /// <summary>
        /// Seats the clamp on a wall pose. The pose and then the target root position must be above
        /// the floor; a failure detaches both surfaces through RecoverRootFromBelowFloor. On
        /// success it records the pose, activates the variant for the current pair, turns and moves
        /// the root so the calibrated wall socket target lands on the edge point, and fits the
        /// jaws.
        /// </summary>
        private bool ApplyWallPose(SmartClampPose pose)
        {
            bool wasWallAttached = HasWallAttachment;
            if (!ValidateSurfacePoseAboveFloor(pose, "wall", out string wallFailureReason))
            {
                Debug.LogWarning("[SmartClamp] Wall attachment rejected for " + name + ": " + wallFailureReason, this);
                RecoverRootFromBelowFloor(wasWallAttached);
                return false;
            }

            wallSurface = pose.surface;
            wallNormalizedPosition = pose.normalizedPosition;
            // With a roof linked the pair variant is chosen, otherwise the wall-only one.
            SmartClampVariantId variantId = roofSurface != null
                ? SmartClampVariantUtility.GetVariant(wallSurface.kind, roofSurface.kind)
                : GetWallOnlyVariant(wallSurface.kind);
            SetActiveVariant(variantId);

            VariantBinding active = GetActiveVariant();
            // Without a wall socket the pose is recorded but the root is not moved.
            if (active == null || active.wallSocket == null)
            {
                NotifyWallAttachmentChanged(wasWallAttached);
                return true;
            }

            // Rotation comes first, because the seating target is read from socket transforms that
            // turn with the root.
            if (alignRootToWallSurface)
            {
                AlignRootRotation(pose);
            }

            Vector3 target = GetWallSeatingTarget(active, pose);
            // The root is moved by the gap between the edge point and the target, so the target
            // lands exactly on the edge point.
            Vector3 delta = pose.edgePoint - target;
            Vector3 targetRootPosition = rootToMove.position + delta;
            if (this.IsClampRootPlacementUnsafelyBelowFloor(targetRootPosition, out string rootFailureReason))
            {
                Debug.LogWarning("[SmartClamp] Wall attachment rejected for " + name + ": " + rootFailureReason, this);
                RecoverRootFromBelowFloor(wasWallAttached);
                return false;
            }

            rootToMove.position = targetRootPosition;
            ApplyJawFit();
            NotifyWallAttachmentChanged(wasWallAttached);
            ReconcileSurfaceStackingSuppression();
            return true;
        }

        /// <summary>
        /// Records the roof pose and updates the variant and jaws; nothing is moved, and nothing is
        /// checked against the floor, so callers validate first.
        /// </summary>
        private void ApplyRoofPose(SmartClampPose pose)
        {
            roofSurface = pose.surface;
            roofNormalizedPosition = pose.normalizedPosition;
            if (wallSurface != null)
            {
                SetActiveVariant(SmartClampVariantUtility.GetVariant(wallSurface.kind, roofSurface.kind));
            }

            ApplyJawFit();
            ReconcileSurfaceStackingSuppression();
        }

        /// <summary>
        /// Projects a world point onto the surface edge and evaluates the pose there, with the
        /// parameter clamped to 0..1.
        /// </summary>
        private static bool TryEvaluateRoofPoseAtHit(
            SmartClampSurfaceMetadata surface,
            Vector3 worldHitPoint,
            out SmartClampPose pose)
        {
            pose = default;
            if (surface == null || surface.edgeStart == null || surface.edgeEnd == null)
            {
                return false;
            }

            Vector3 edgeStart = surface.edgeStart.position;
            Vector3 edgeVector = surface.edgeEnd.position - edgeStart;
            float edgeLengthSq = edgeVector.sqrMagnitude;
            if (edgeLengthSq <= DirectionEpsilon)
            {
                return false;
            }

            float normalizedPosition = Mathf.Clamp01(Vector3.Dot(worldHitPoint - edgeStart, edgeVector) / edgeLengthSq);
            return surface.TryEvaluate(normalizedPosition, out pose);
        }

        /// <summary>
        /// Builds the edge and insertion directions the clamp's roof mouth wants from the wall
        /// pose. The edge comes from the wall, flipped to agree with the roof's edge direction.
        /// Insertion comes from the roof axis markers, or from the horizontal socket-to-socket
        /// direction, or from the facing-adjusted wall normal, and in the last resort from up ×
        /// edge, turned toward the wall's outward side.
        /// </summary>
        private bool TryGetDesiredRoofFrame(
            VariantBinding active,
            SmartClampPose wallPose,
            Vector3 sourceRoofEdgeDirection,
            out Vector3 targetEdgeDirection,
            out Vector3 targetInsertionDirection)
        {
            targetEdgeDirection = wallPose.edgeDirection;
            targetInsertionDirection = Vector3.zero;
            Vector3 wallUp = wallPose.up.sqrMagnitude > DirectionEpsilon ? wallPose.up.normalized : Vector3.up;

            Vector3 wallSocketToRoofSocket = Vector3.zero;
            if (active != null && active.wallSocket != null && active.roofSocket != null)
            {
                wallSocketToRoofSocket = Vector3.ProjectOnPlane(
                    active.roofSocket.position - active.wallSocket.position,
                    wallUp);
            }

            // If the two sockets coincide horizontally, the facing-adjusted wall normal gives the
            // side the roof lies on.
            if (wallSocketToRoofSocket.sqrMagnitude <= DirectionEpsilon)
            {
                wallSocketToRoofSocket = facing == SmartClampFacing.Back ? -wallPose.outwardNormal : wallPose.outwardNormal;
                wallSocketToRoofSocket = Vector3.ProjectOnPlane(wallSocketToRoofSocket, wallUp);
            }

            if (!TryResolveRoofMouthInsertionDirection(active, targetEdgeDirection, wallUp, wallSocketToRoofSocket, out targetInsertionDirection))
            {
                targetInsertionDirection = wallSocketToRoofSocket;
            }

            // Insertion is made perpendicular to the edge, so the two directions form a frame.
            targetInsertionDirection = Vector3.ProjectOnPlane(targetInsertionDirection, targetEdgeDirection);
            if (targetInsertionDirection.sqrMagnitude <= DirectionEpsilon)
            {
                targetInsertionDirection = Vector3.Cross(wallUp, targetEdgeDirection);
                if (Vector3.Dot(targetInsertionDirection, wallPose.outwardNormal) < 0f)
                {
                    targetInsertionDirection = -targetInsertionDirection;
                }
            }

            if (targetEdgeDirection.sqrMagnitude <= DirectionEpsilon || targetInsertionDirection.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            targetEdgeDirection.Normalize();
            targetInsertionDirection.Normalize();
            // The edge direction is flipped to agree with the roof's, so frame rotations never try
            // to swap the roof end for end.
            if (sourceRoofEdgeDirection.sqrMagnitude > DirectionEpsilon &&
                Vector3.Dot(sourceRoofEdgeDirection.normalized, targetEdgeDirection) < 0f)
            {
                targetEdgeDirection = -targetEdgeDirection;
            }

            return true;
        }

        /// <summary>
        /// Takes the insertion direction from the vector between the roof socket and the roof axis
        /// marker, made perpendicular to the edge and oriented toward the preferred side.
        /// </summary>
        private static bool TryResolveRoofMouthInsertionDirection(
            VariantBinding active,
            Vector3 targetEdgeDirection,
            Vector3 wallUp,
            Vector3 preferredInsertionDirection,
            out Vector3 insertionDirection)
        {
            insertionDirection = Vector3.zero;
            if (active == null || active.roofSocket == null || active.roofAxis == null)
            {
                return false;
            }

            Vector3 roofInsertionAxis = active.roofAxis.position - active.roofSocket.position;
            roofInsertionAxis = Vector3.ProjectOnPlane(roofInsertionAxis, targetEdgeDirection);
            if (roofInsertionAxis.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            roofInsertionAxis.Normalize();
            Vector3 up = wallUp.sqrMagnitude > DirectionEpsilon ? wallUp.normalized : Vector3.up;
            // An absolute dot product above 0.65 means the marker vector is within about 49° of
            // vertical.
            if (Mathf.Abs(Vector3.Dot(roofInsertionAxis, up)) > 0.65f)
            {
                // If the source variant has the insertion axis on the vertical axis, do not inherit
                // that axis; use the direction across the edge instead.
                insertionDirection = Vector3.Cross(targetEdgeDirection.normalized, roofInsertionAxis);
            }
            else
            {
                insertionDirection = roofInsertionAxis;
            }

            insertionDirection = Vector3.ProjectOnPlane(insertionDirection, targetEdgeDirection);
            if (insertionDirection.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            // Flipped when it points away from the preferred direction, so a marker that is
            // mirrored by the facing still inserts toward the roof.
            if (preferredInsertionDirection.sqrMagnitude > DirectionEpsilon &&
                Vector3.Dot(insertionDirection.normalized, preferredInsertionDirection.normalized) < 0f)
            {
                insertionDirection = -insertionDirection;
            }

            return true;
        }

        /// <summary>
        /// The resulting rotation maps the source frame onto the target frame: it turns the source
        /// edge onto the target edge and the source insertion onto the target insertion.
        /// </summary>
        private static bool TryGetRotationBetweenFrames(
            Vector3 sourceEdgeDirection,
            Vector3 sourceInsertionDirection,
            Vector3 targetEdgeDirection,
            Vector3 targetInsertionDirection,
            out Quaternion rotationDelta)
        {
            rotationDelta = Quaternion.identity;
            if (!TryBuildEdgeInsertionFrame(sourceEdgeDirection, sourceInsertionDirection, out Quaternion sourceFrame) ||
                !TryBuildEdgeInsertionFrame(targetEdgeDirection, targetInsertionDirection, out Quaternion targetFrame))
            {
                return false;
            }

            rotationDelta = targetFrame * Quaternion.Inverse(sourceFrame);
            return true;
        }

        /// <summary>
        /// Builds a rotation whose forward axis is the insertion direction and whose right axis is
        /// the edge: with up = insertion × edge, right = up × insertion = edge for perpendicular
        /// unit vectors. It fails when the two directions are degenerate or parallel.
        /// </summary>
        private static bool TryBuildEdgeInsertionFrame(
            Vector3 edgeDirection,
            Vector3 insertionDirection,
            out Quaternion frame)
        {
            frame = Quaternion.identity;
            if (edgeDirection.sqrMagnitude <= DirectionEpsilon || insertionDirection.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            Vector3 forward = edgeDirection.normalized;
            Vector3 insertion = Vector3.ProjectOnPlane(insertionDirection, forward);
            if (insertion.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            insertion.Normalize();
            Vector3 up = Vector3.Cross(insertion, forward);
            if (up.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            frame = Quaternion.LookRotation(insertion, up.normalized);
            return true;
        }

        /// <summary>
        /// Rotates a transform about a world pivot by keeping its offset from the pivot, rotated,
        /// and rotating its orientation by the same amount.
        /// </summary>
        private static void RotateTransformAround(Transform target, Vector3 pivot, Quaternion rotationDelta)
        {
            if (target == null)
            {
                return;
            }

            target.position = pivot + (rotationDelta * (target.position - pivot));
            target.rotation = rotationDelta * target.rotation;
        }

        /// <summary>
        /// Roof seating target: the roof socket, shifted along the wall edge, along wall up, and
        /// along insertion by the calibration offsets, then corrected in three steps into the grip
        /// opening, onto the visible insertion face, and onto the visible mouth centre. The last
        /// two steps apply only when their calibration flag is set.
        /// </summary>
        private Vector3 GetRoofSeatingTarget(
            VariantBinding active,
            SmartClampPose wallPose,
            SmartClampPose roofPose,
            Vector3 targetEdgeDirection,
            Vector3 targetInsertionDirection)
        {
            Vector3 target = active.roofSocket.position;
            SmartClampSeatingCalibration roofCalibration = GetRoofSeatingCalibration();
            Vector3 wallUp = wallPose.up.sqrMagnitude > DirectionEpsilon ? wallPose.up.normalized : Vector3.up;
            Vector3 wallForward = wallPose.edgeDirection.sqrMagnitude > DirectionEpsilon
                ? wallPose.edgeDirection.normalized
                : targetEdgeDirection.normalized;
            Vector3 insertionDirection = targetInsertionDirection.sqrMagnitude > DirectionEpsilon
                ? targetInsertionDirection.normalized
                : Vector3.zero;

            target += wallForward * roofCalibration.roofEdgeLateralOffset;
            target += wallUp * roofCalibration.roofUpOffset;
            target += insertionDirection * GetRoofInsertionSeatingOffset();
            target = ProjectRoofTargetIntoCalibratedGripOpening(active, target, roofPose);
            target = ProjectRoofTargetIntoCalibratedVisibleInsertionFace(active, target, roofPose, insertionDirection, roofCalibration);
            return ProjectRoofTargetIntoCalibratedVisibleGripMouthCenter(active, target, roofPose, roofCalibration);
        }

        /// <summary>
        /// Wall seating target: the wall socket, pushed outward by half the wall thickness (scaled
        /// by the inset scale) plus a named offset, lowered so the wall sits below the grip centre
        /// with clearance, raised by a named up offset, and finally placed within the grip span.
        /// The outward inset and the lowering are skipped when the grip axis itself runs along the
        /// normal or along up.
        /// </summary>
        private Vector3 GetWallSeatingTarget(VariantBinding active, SmartClampPose wallPose)
        {
            Vector3 target = active.wallSocket.position;
            SmartClampSeatingCalibration wallCalibration = GetWallSeatingCalibration();
            Vector3 wallUp = wallPose.up.sqrMagnitude > DirectionEpsilon ? wallPose.up.normalized : Vector3.up;
            Vector3 wallOutwardNormal = wallPose.outwardNormal.sqrMagnitude > DirectionEpsilon
                ? wallPose.outwardNormal.normalized
                : Vector3.zero;
            bool usesMarkerNormalSeatingAxis = false;
            bool usesMarkerUpSeatingAxis = false;
            float renderedGripOpening = 0f;
            // A grip axis within about 49° of the wall normal or of up means the markers already
            // measure that direction, so the matching estimate below is skipped.
            if (TryGetWallGripFrame(active, out Vector3 renderedGripAxis, out renderedGripOpening))
            {
                usesMarkerNormalSeatingAxis = wallOutwardNormal.sqrMagnitude > DirectionEpsilon &&
                                              Mathf.Abs(Vector3.Dot(renderedGripAxis, wallOutwardNormal)) > 0.65f;
                usesMarkerUpSeatingAxis = Mathf.Abs(Vector3.Dot(renderedGripAxis, wallUp)) > 0.65f;
            }

            if (wallPose.surface != null && wallPose.outwardNormal.sqrMagnitude > DirectionEpsilon)
            {
                // Example: a 0.04 m wall with inset scale 0.5 moves the target 0.02 m outward,
                // from the outer edge to the middle of the profile.
                float thicknessInset = usesMarkerNormalSeatingAxis
                    ? 0f
                    : wallPose.surface.thickness * Mathf.Max(0f, wallCalibration.wallProfileInsetScale);
                target += wallOutwardNormal * (thicknessInset + wallCalibration.wallAdditionalInsertionOffset);
            }

            if (!usesMarkerUpSeatingAxis && wallPose.surface != null && renderedGripOpening > DirectionEpsilon)
            {
                float clearance = Mathf.Max(0f, wallCalibration.wallGripFaceClearance);
                float halfSurfaceThickness = wallPose.surface.thickness * 0.5f;
                // Half the opening minus half the thickness minus clearance: an opening of 0.05, a
                // thickness of 0.02 and a clearance of 0.0015 give 0.025−0.01−0.0015 = 0.0135 m
                // downward, never negative.
                float gripOffset = (renderedGripOpening * 0.5f) - halfSurfaceThickness - clearance;
                gripOffset = Mathf.Max(0f, gripOffset);
                target -= wallUp * gripOffset;
            }

            if (wallPose.up.sqrMagnitude > DirectionEpsilon)
            {
                target += wallUp * wallCalibration.wallAdditionalUpOffset;
            }

            return ProjectWallTargetIntoCalibratedGripOpening(active, target, wallPose.surface, wallCalibration);
        }

        /// <summary>
        /// Unit grip axis from the fixed to the movable wall face marker, and the opening between
        /// them; false when markers are missing or coincide.
        /// </summary>
        private static bool TryGetWallGripFrame(VariantBinding active, out Vector3 gripAxis, out float opening)
        {
            gripAxis = Vector3.zero;
            opening = 0f;
            if (active == null || active.wallFixedFaceMarker == null || active.wallMovableFaceMarker == null)
            {
                return false;
            }

            gripAxis = active.wallMovableFaceMarker.position - active.wallFixedFaceMarker.position;
            opening = gripAxis.magnitude;
            if (opening <= DirectionEpsilon)
            {
                return false;
            }

            gripAxis /= opening;
            return true;
        }

        /// <summary>
        /// Picks the ELB calibration for an ELB wall and the EGF one otherwise, building one from
        /// the roof calibration values when the field is null.
        /// </summary>
        private SmartClampSeatingCalibration GetWallSeatingCalibration()
        {
            if (wallSurface != null && wallSurface.kind == SmartClampSurfaceKind.ELB)
            {
                return elbSeatingCalibration ?? BuildLegacySeatingCalibration(SmartClampSurfaceKind.ELB);
            }

            return egfSeatingCalibration ?? BuildLegacySeatingCalibration(SmartClampSurfaceKind.EGF);
        }

        /// <summary>
        /// Same selection, keyed on the roof kind.
        /// </summary>
        private SmartClampSeatingCalibration GetRoofSeatingCalibration()
        {
            if (roofSurface != null && roofSurface.kind == SmartClampSurfaceKind.ELB)
            {
                return elbSeatingCalibration ?? BuildLegacySeatingCalibration(SmartClampSurfaceKind.ELB);
            }

            return egfSeatingCalibration ?? BuildLegacySeatingCalibration(SmartClampSurfaceKind.EGF);
        }

        /// <summary>
        /// Builds a full seating calibration from the roof calibration or the hidden fallback
        /// values, with fixed wall defaults; for the EGF kind it seats the visible roof insertion
        /// face.
        /// </summary>
        private SmartClampSeatingCalibration BuildLegacySeatingCalibration(SmartClampSurfaceKind kind)
        {
            RoofSeatingCalibration roofCalibration = kind == SmartClampSurfaceKind.ELB
                ? elbRoofCalibration
                : egfRoofCalibration;
            roofCalibration ??= kind == SmartClampSurfaceKind.ELB
                ? new RoofSeatingCalibration
                {
                    roofKind = SmartClampSurfaceKind.ELB,
                    insertionOffset = elbRoofSeatingInsertionOffset,
                    gripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
                    gripFaceBias = Mathf.Abs(elbRoofGripFaceBias),
                    wallUpOffset = elbRoofSeatingVerticalOffset
                }
                : new RoofSeatingCalibration
                {
                    roofKind = SmartClampSurfaceKind.EGF,
                    insertionOffset = egfRoofSeatingInsertionOffset,
                    gripFaceBiasTarget = GripFaceBiasTarget.MovableFace,
                    gripFaceBias = Mathf.Abs(egfRoofGripFaceBias),
                    wallUpOffset = egfRoofSeatingVerticalOffset
                };

            return new SmartClampSeatingCalibration
            {
                kind = kind,
                wallProfileInsetScale = 0.5f,
                wallGripFaceClearance = 0.0015f,
                wallGripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
                wallAdditionalInsertionOffset = 0f,
                wallAdditionalUpOffset = 0f,
                roofEdgeLateralOffset = roofSeatingAlongEdgeOffset,
                roofUpOffset = roofCalibration.wallUpOffset,
                seatVisibleRoofInsertionFace = kind == SmartClampSurfaceKind.EGF,
                roofInsertionOffset = roofCalibration.insertionOffset,
                seatVisibleRoofGripMouthCenter = false,
                roofVisibleGripMouthCenterOffset = 0f,
                roofGripFaceBiasTarget = roofCalibration.gripFaceBiasTarget,
                roofGripFaceBias = Mathf.Abs(roofCalibration.gripFaceBias),
                calibrationSource =
                    "Runtime legacy fallback from named roof calibration and SmartClampSurfaceMetadata thickness."
            };
        }

        /// <summary>
        /// Returns the roof calibration for the roof kind, or one built from the hidden fallback
        /// values when it is null.
        /// </summary>
        private RoofSeatingCalibration GetRoofCalibration()
        {
            if (roofSurface != null && roofSurface.kind == SmartClampSurfaceKind.ELB)
            {
                return elbRoofCalibration ?? new RoofSeatingCalibration
                {
                    roofKind = SmartClampSurfaceKind.ELB,
                    insertionOffset = elbRoofSeatingInsertionOffset,
                    gripFaceBiasTarget = GripFaceBiasTarget.FixedFace,
                    gripFaceBias = Mathf.Abs(elbRoofGripFaceBias),
                    wallUpOffset = elbRoofSeatingVerticalOffset
                };
            }

            return egfRoofCalibration ?? new RoofSeatingCalibration
            {
                roofKind = SmartClampSurfaceKind.EGF,
                insertionOffset = egfRoofSeatingInsertionOffset,
                gripFaceBiasTarget = GripFaceBiasTarget.MovableFace,
                gripFaceBias = Mathf.Abs(egfRoofGripFaceBias),
                wallUpOffset = egfRoofSeatingVerticalOffset
            };
        }

        /// <summary>
        /// Total distance along insertion: the component-wide offset plus the calibration's.
        /// </summary>
        private float GetRoofInsertionSeatingOffset()
        {
            return roofSeatingInsertionOffset + GetRoofSeatingCalibration().roofInsertionOffset;
        }

        /// <summary>
        /// Shifts the target along the roof grip axis so that it sits at half the grip span plus a
        /// signed bias from the fixed face; the offset to the roof's nearest rendered face along
        /// that axis is included. Example: a span of 0.04 with an EGF bias of +0.003 aims 0.023 m
        /// from the fixed face.
        /// </summary>
        private Vector3 ProjectRoofTargetIntoCalibratedGripOpening(VariantBinding active, Vector3 target, SmartClampPose roofPose)
        {
            if (active == null || active.roofFixedFaceMarker == null || active.roofMovableFaceMarker == null)
            {
                return target;
            }

            Vector3 markerVector = active.roofMovableFaceMarker.position - active.roofFixedFaceMarker.position;
            float markerSpan = markerVector.magnitude;
            if (markerSpan <= DirectionEpsilon)
            {
                return target;
            }

            SmartClampSeatingCalibration calibration = GetRoofSeatingCalibration();
            Vector3 gripAxis = markerVector / markerSpan;
            float bias = calibration.roofGripFaceBiasTarget == GripFaceBiasTarget.MovableFace
                ? Mathf.Abs(calibration.roofGripFaceBias)
                : -Mathf.Abs(calibration.roofGripFaceBias);
            float targetFromFixedFace = (markerSpan * 0.5f) + bias;
            float renderedOffset = 0f;
            if (TryGetClosestRenderedSurfaceOffsetAlongAxis(roofPose, gripAxis, out float renderedOffsetResult))
            {
                renderedOffset = renderedOffsetResult;
            }

            float currentFromFixedFace = Vector3.Dot(target - active.roofFixedFaceMarker.position, gripAxis) + renderedOffset;
            return target + gripAxis * (targetFromFixedFace - currentFromFixedFace);
        }

        /// <summary>
        /// Moves the target so that, along insertion, the roof's nearest visible face sits at the
        /// named insertion offset from the roof socket, while also keeping the grip-axis placement.
        /// When the grip and insertion axes are not perpendicular, both conditions are solved
        /// together.
        /// </summary>
        private Vector3 ProjectRoofTargetIntoCalibratedVisibleInsertionFace(
            VariantBinding active,
            Vector3 target,
            SmartClampPose roofPose,
            Vector3 insertionDirection,
            SmartClampSeatingCalibration calibration)
        {
            if (calibration == null ||
                !calibration.seatVisibleRoofInsertionFace ||
                active == null ||
                active.roofSocket == null ||
                insertionDirection.sqrMagnitude <= DirectionEpsilon)
            {
                return target;
            }

            Vector3 insertionAxis = insertionDirection.normalized;
            if (!TryGetClosestRenderedSurfaceOffsetAlongAxis(roofPose, insertionAxis, out float renderedOffset))
            {
                return target;
            }

            float targetAlongInsertion = roofSeatingInsertionOffset + calibration.roofInsertionOffset;
            float currentAlongInsertion = Vector3.Dot(target - active.roofSocket.position, insertionAxis) + renderedOffset;
            float insertionCorrection = targetAlongInsertion - currentAlongInsertion;

            if (active.roofFixedFaceMarker == null || active.roofMovableFaceMarker == null)
            {
                return target + insertionAxis * insertionCorrection;
            }

            Vector3 gripVector = active.roofMovableFaceMarker.position - active.roofFixedFaceMarker.position;
            float gripSpan = gripVector.magnitude;
            if (gripSpan <= DirectionEpsilon)
            {
                return target + insertionAxis * insertionCorrection;
            }

            Vector3 gripAxis = gripVector / gripSpan;
            float bias = calibration.roofGripFaceBiasTarget == GripFaceBiasTarget.MovableFace
                ? Mathf.Abs(calibration.roofGripFaceBias)
                : -Mathf.Abs(calibration.roofGripFaceBias);
            float targetFromFixedFace = (gripSpan * 0.5f) + bias;
            float gripRenderedOffset = 0f;
            if (TryGetClosestRenderedSurfaceOffsetAlongAxis(roofPose, gripAxis, out float gripRenderedOffsetResult))
            {
                gripRenderedOffset = gripRenderedOffsetResult;
            }

            float currentFromFixedFace = Vector3.Dot(target - active.roofFixedFaceMarker.position, gripAxis) + gripRenderedOffset;
            float gripCorrection = targetFromFixedFace - currentFromFixedFace;
            float gripInsertionDot = Mathf.Clamp(Vector3.Dot(gripAxis, insertionAxis), -1f, 1f);
            float denominator = 1f - (gripInsertionDot * gripInsertionDot);
            if (denominator <= DirectionEpsilon)
            {
                return target + insertionAxis * insertionCorrection;
            }

            // Solving a·g + b·i so that the projections change by gripCorrection along g and by
            // insertionCorrection along i: with d = g·i, a = (gc − d·ic)/(1 − d²) and b = (ic −
            // d·gc)/(1 − d²). For perpendicular axes this reduces to a = gc and b = ic.
            float gripMultiplier = (gripCorrection - (gripInsertionDot * insertionCorrection)) / denominator;
            float insertionMultiplier = (insertionCorrection - (gripInsertionDot * gripCorrection)) / denominator;

            return target +
                   gripAxis * gripMultiplier +
                   insertionAxis * insertionMultiplier;
        }

        /// <summary>
        /// Optionally centres the roof's visible extent along the grip axis at the measured mouth
        /// centre offset from the roof socket.
        /// </summary>
        private Vector3 ProjectRoofTargetIntoCalibratedVisibleGripMouthCenter(
            VariantBinding active,
            Vector3 target,
            SmartClampPose roofPose,
            SmartClampSeatingCalibration calibration)
        {
            if (calibration == null ||
                !calibration.seatVisibleRoofGripMouthCenter ||
                active == null ||
                active.roofSocket == null ||
                active.roofFixedFaceMarker == null ||
                active.roofMovableFaceMarker == null)
            {
                return target;
            }

            Vector3 gripVector = active.roofMovableFaceMarker.position - active.roofFixedFaceMarker.position;
            float gripSpan = gripVector.magnitude;
            if (gripSpan <= DirectionEpsilon)
            {
                return target;
            }

            Vector3 gripAxis = gripVector / gripSpan;
            if (!TryGetRenderedSurfaceBoundsAlongAxis(roofPose, gripAxis, out float rawMin, out float rawMax))
            {
                return target;
            }

            float rawCenterOffset = (rawMin + rawMax) * 0.5f;
            float currentCenterFromSocket = Vector3.Dot(target - active.roofSocket.position, gripAxis) + rawCenterOffset;
            float correction = calibration.roofVisibleGripMouthCenterOffset - currentCenterFromSocket;
            return target + gripAxis * correction;
        }

        /// <summary>
        /// Finds the end of a rendered roof part that lies nearest the roof edge point along the
        /// axis, and returns its signed offset; glow, emissive, snapping and clamp-marker renderers
        /// are ignored.
        /// </summary>
        private static bool TryGetClosestRenderedSurfaceOffsetAlongAxis(SmartClampPose pose, Vector3 axis, out float offset)
        {
            offset = 0f;
            if (pose.surface == null || axis.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            Transform surfaceRoot = GetSurfaceRoot(pose.surface);
            if (surfaceRoot == null)
            {
                return false;
            }

            Vector3 normalizedAxis = axis.normalized;
            bool hasRenderedSurface = false;
            float smallestAbsoluteOffset = float.MaxValue;
            Renderer[] renderers = surfaceRoot.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy || renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                // Renderers whose names mark highlight or snapping geometry are skipped, so only
                // the physical profile is measured.
                string rendererName = renderer.gameObject.name;
                if (!string.IsNullOrEmpty(rendererName))
                {
                    rendererName = rendererName.ToLowerInvariant();
                    if (rendererName.Contains("glow") ||
                        rendererName.Contains("emissive") ||
                        rendererName.Contains("snapping") ||
                        rendererName.Contains("clamp10") ||
                        rendererName.Contains("clamp15") ||
                        rendererName.Contains("clamp45"))
                    {
                        continue;
                    }
                }

                GetRendererFootprintAlongAxis(renderer, normalizedAxis, pose.edgePoint, out float rendererMin, out float rendererMax);
                // Both ends of each footprint compete, and the one with the smallest absolute
                // offset, on either side, wins.
                float minAbsoluteOffset = Mathf.Abs(rendererMin);
                if (minAbsoluteOffset < smallestAbsoluteOffset)
                {
                    smallestAbsoluteOffset = minAbsoluteOffset;
                    offset = rendererMin;
                    hasRenderedSurface = true;
                }

                float maxAbsoluteOffset = Mathf.Abs(rendererMax);
                if (maxAbsoluteOffset < smallestAbsoluteOffset)
                {
                    smallestAbsoluteOffset = maxAbsoluteOffset;
                    offset = rendererMax;
                    hasRenderedSurface = true;
                }
            }

            return hasRenderedSurface;
        }

        /// <summary>
        /// Overall rendered extent of the roof product along the axis, relative to the roof edge
        /// point, using the same renderer filter.
        /// </summary>
        private static bool TryGetRenderedSurfaceBoundsAlongAxis(SmartClampPose pose, Vector3 axis, out float min, out float max)
        {
            min = 0f;
            max = 0f;
            if (pose.surface == null || axis.sqrMagnitude <= DirectionEpsilon)
            {
                return false;
            }

            Transform surfaceRoot = GetSurfaceRoot(pose.surface);
            if (surfaceRoot == null)
            {
                return false;
            }

            Vector3 normalizedAxis = axis.normalized;
            bool hasRenderedSurface = false;
            float rawMin = float.MaxValue;
            float rawMax = float.MinValue;
            Renderer[] renderers = surfaceRoot.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (ShouldIgnoreRenderedSurface(renderer))
                {
                    continue;
                }

                GetRendererFootprintAlongAxis(renderer, normalizedAxis, pose.edgePoint, out float rendererMin, out float rendererMax);
                rawMin = Mathf.Min(rawMin, rendererMin);
                rawMax = Mathf.Max(rawMax, rendererMax);
                hasRenderedSurface = true;
            }

            if (!hasRenderedSurface)
            {
                return false;
            }

            min = rawMin;
            max = rawMax;
            return true;
        }

        /// <summary>
        /// Skips disabled, inactive and particle renderers and, by lower-case name, glow, emissive,
        /// snapping and clamp-marker geometry.
        /// </summary>
        private static bool ShouldIgnoreRenderedSurface(Renderer renderer)
        {
            if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy || renderer is ParticleSystemRenderer)
            {
                return true;
            }

            string rendererName = renderer.gameObject.name;
            if (string.IsNullOrEmpty(rendererName))
            {
                return false;
            }

            rendererName = rendererName.ToLowerInvariant();
            return rendererName.Contains("glow") ||
                   rendererName.Contains("emissive") ||
                   rendererName.Contains("snapping") ||
                   rendererName.Contains("clamp10") ||
                   rendererName.Contains("clamp15") ||
                   rendererName.Contains("clamp45");
        }

        /// <summary>
        /// Places the target along the wall grip axis at half the wall thickness plus clearance
        /// from the chosen face, clamped so the wall fits within the span. Example: a thickness of
        /// 0.02 and a clearance of 0.0015 aim 0.0115 m from the fixed face; with a span of 0.05 the
        /// allowed range is 0.01..0.04, so this stays.
        /// </summary>
        private Vector3 ProjectWallTargetIntoCalibratedGripOpening(
            VariantBinding active,
            Vector3 target,
            SmartClampSurfaceMetadata surface,
            SmartClampSeatingCalibration calibration)
        {
            if (active == null ||
                active.wallFixedFaceMarker == null ||
                active.wallMovableFaceMarker == null ||
                surface == null ||
                surface.thickness <= 0f)
            {
                return target;
            }

            Vector3 markerVector = active.wallMovableFaceMarker.position - active.wallFixedFaceMarker.position;
            float markerSpan = markerVector.magnitude;
            if (markerSpan <= DirectionEpsilon)
            {
                return target;
            }

            Vector3 gripAxis = markerVector / markerSpan;
            float clearance = Mathf.Max(0f, calibration.wallGripFaceClearance);
            float halfSurfaceThickness = surface.thickness * 0.5f;
            float targetFromFixedFace = calibration.wallGripFaceBiasTarget == GripFaceBiasTarget.MovableFace
                ? markerSpan - halfSurfaceThickness - clearance
                : halfSurfaceThickness + clearance;
            targetFromFixedFace = Mathf.Clamp(targetFromFixedFace, halfSurfaceThickness, markerSpan - halfSurfaceThickness);

            float currentFromFixedFace = Vector3.Dot(
                target - active.wallFixedFaceMarker.position,
                gripAxis);
            return target + gripAxis * (targetFromFixedFace - currentFromFixedFace);
        }

        /// <summary>
        /// Turns the root so that its forward axis faces the wall's outward normal (reversed for
        /// Back facing) with the wall's up, then applies the yaw offset about the root's own up
        /// axis.
        /// </summary>
        private void AlignRootRotation(SmartClampPose pose)
        {
            if (rootToMove == null ||
                pose.edgeDirection.sqrMagnitude <= DirectionEpsilon)
            {
                return;
            }

            Vector3 up = pose.up.sqrMagnitude > DirectionEpsilon ? pose.up : Vector3.up;
            Vector3 outward = pose.outwardNormal.sqrMagnitude > DirectionEpsilon
                ? pose.outwardNormal
                : Vector3.Cross(pose.edgeDirection, up);
            if (facing == SmartClampFacing.Back)
            {
                outward = -outward;
            }

            if (outward.sqrMagnitude <= DirectionEpsilon)
            {
                return;
            }

            Quaternion facingRotation = Quaternion.LookRotation(outward.normalized, up.normalized);
            rootToMove.rotation = facingRotation * Quaternion.AngleAxis(wallYawOffsetDegrees, Vector3.up);
        }

        /// <summary>
        /// Repairs the roof after the wall has been seated. When the roof may move, a failed graph
        /// solve drops the roof and raises the event. Otherwise the clamp's parameter is
        /// re-anchored on the fixed roof; failures are counted toward auto-detach and, until then,
        /// the roof is kept at its stored parameter. An unusable or incompatible roof is dropped,
        /// keeping the wall.
        /// </summary>
        private void RefreshCurrentRoofAttachment(SmartClampPose wallPose, bool canMoveRoofRoot)
        {
            if (roofSurface == null)
            {
                ResetFixedRoofReanchorFailureCount();
                return;
            }

            bool roofLinkIsUsable = wallSurface != null &&
                                    IsSurfaceUsable(roofSurface) &&
                                    IsRoofCompatible(wallSurface.kind, roofSurface.kind);
            if (roofLinkIsUsable)
            {
                if (canMoveRoofRoot)
                {
                    if (TrySolveLinkedRoofGraph(wallPose, true, out string roofGraphFailureReason))
                    {
                        ResetFixedRoofReanchorFailureCount();
                        return;
                    }

                    if (!string.IsNullOrEmpty(roofGraphFailureReason))
                    {
                        Debug.LogWarning("[SmartClamp] Linked roof graph solve failed for " + name + ": " + roofGraphFailureReason, this);
                    }

                    DisconnectRoof();
                    RoofAttachmentAutoDetached?.Invoke();
                    return;
                }

                bool wasReanchorFailure = false;
                if (TryReanchorFixedRoofAttachment(wallPose, out string failureReason))
                {
                    ResetFixedRoofReanchorFailureCount();
                    return;
                }

                // The count is not reset on this path, so repeated failures accumulate toward the
                // threshold.
                wasReanchorFailure = true;
                if (TryAutoDetachFailedFixedRoofAttachment(failureReason))
                {
                    return;
                }

                if (!string.IsNullOrEmpty(failureReason))
                {
                    Debug.LogWarning("[SmartClamp] Fixed roof re-anchor failed for " + name + ": " + failureReason, this);
                }

                if (roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose correctedPose))
                {
                    if (!ValidateSurfacePoseAboveFloor(correctedPose, "roof", out string roofFailureReason))
                    {
                        Debug.LogWarning("[SmartClamp] Roof link rejected for " + name + ": " + roofFailureReason, this);
                        roofSurface = null;
                        ResetFixedRoofReanchorFailureCount();
                        if (wallSurface != null)
                        {
                            SetActiveVariant(GetWallOnlyVariant(wallSurface.kind));
                            ApplyJawFit();
                        }

                        return;
                    }

                    ApplyRoofPose(correctedPose);
                    if (!wasReanchorFailure)
                    {
                        ResetFixedRoofReanchorFailureCount();
                    }

                    return;
                }
            }

            roofSurface = null;
            ResetFixedRoofReanchorFailureCount();
            // A roof request may have temporarily selected a roof variant. If the roof is no longer
            // valid, preserve the wall attachment but return to the wall-only variant.
            if (wallSurface != null)
            {
                SetActiveVariant(GetWallOnlyVariant(wallSurface.kind));
                ApplyJawFit();
            }
        }

        /// <summary>
        /// Slides the clamp's parameter on a roof that stays still, to where the clamp mouth now
        /// points. It projects the seating target onto the roof edge, evaluates the target again at
        /// that pose, and accepts only when the residual is within tolerance. The roof product is
        /// not moved.
        /// </summary>
        private bool TryReanchorFixedRoofAttachment(SmartClampPose wallPose, out string failureReason)
        {
            failureReason = string.Empty;
            if (roofSurface == null)
            {
                return true;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null)
            {
                failureReason = "active clamp variant is missing";
                return false;
            }

            if (!roofSurface.TryEvaluate(roofNormalizedPosition, out SmartClampPose currentRoofPose))
            {
                failureReason = "current roof edge parameter is invalid";
                return false;
            }

            if (!ValidateSurfacePoseAboveFloor(currentRoofPose, "roof", out failureReason))
            {
                return false;
            }

            if (!TryGetDesiredRoofFrame(
                    active,
                    wallPose,
                    currentRoofPose.edgeDirection,
                    out Vector3 targetEdgeDirection,
                    out Vector3 targetInsertionDirection))
            {
                failureReason = "could not rebuild current roof mouth frame";
                return false;
            }

            Vector3 currentTarget = GetRoofSeatingTarget(
                active,
                wallPose,
                currentRoofPose,
                targetEdgeDirection,
                targetInsertionDirection);
            if (!TryEvaluateRoofPoseAtHit(roofSurface, currentTarget, out SmartClampPose correctedPose))
            {
                failureReason = "could not project current clamp mouth target onto fixed roof edge";
                return false;
            }

            if (!ValidateSurfacePoseAboveFloor(correctedPose, "roof", out failureReason))
            {
                return false;
            }

            if (!TryGetDesiredRoofFrame(
                    active,
                    wallPose,
                    correctedPose.edgeDirection,
                    out Vector3 correctedEdgeDirection,
                    out Vector3 correctedInsertionDirection))
            {
                failureReason = "could not rebuild projected roof mouth frame";
                return false;
            }

            Vector3 correctedTarget = GetRoofSeatingTarget(
                active,
                wallPose,
                correctedPose,
                correctedEdgeDirection,
                correctedInsertionDirection);
            float residual = Vector3.Distance(correctedPose.edgePoint, correctedTarget);
            float tolerance = GetConstraintResidualTolerance();
            if (residual > tolerance)
            {
                failureReason = $"fixed roof residual {residual:0.000000}m exceeds derived tolerance {tolerance:0.000000}m";
                return false;
            }

            ApplyRoofPose(correctedPose);
            return true;
        }

        /// <summary>
        /// Counts one more failure and detaches the roof when the count reaches the threshold;
        /// returns whether it detached.
        /// </summary>
        private bool TryAutoDetachFailedFixedRoofAttachment(string failureReason)
        {
            fixedRoofReanchorFailureCount++;
            if (fixedRoofReanchorFailureCount < FixedRoofReanchorFailureAutoDetachThreshold)
            {
                return false;
            }

            Debug.LogWarning($"[SmartClamp] Auto-detached roof link for {name} after {fixedRoofReanchorFailureCount} consecutive fixed roof re-anchor failures: {failureReason}", this);
            DisconnectRoof();
            RoofAttachmentAutoDetached?.Invoke();
            return true;
        }

        private void ResetFixedRoofReanchorFailureCount()
        {
            fixedRoofReanchorFailureCount = 0;
        }

        /// <summary>
        /// True when the wall product moved more than 0.01 mm or turned more than 0.01° since the
        /// snapshot. A missing wall root invalidates the snapshot.
        /// </summary>
        private bool HasLinkedWallRootMoved()
        {
            if (!hasLinkedRootSnapshot || wallSurface == null)
            {
                return false;
            }

            Transform wallRoot = GetSurfaceRoot(wallSurface);
            if (wallRoot == null)
            {
                hasLinkedRootSnapshot = false;
                return false;
            }

            return Vector3.Distance(wallRoot.position, lastLinkedWallRootPosition) > LinkedRootMoveEpsilon ||
                   Quaternion.Angle(wallRoot.rotation, lastLinkedWallRootRotation) > 0.01f;
        }

        /// <summary>
        /// World movement of the clamp root since the snapshot, or zero without a snapshot.
        /// </summary>
        private Vector3 GetLinkedClampRootDelta()
        {
            if (!hasLinkedRootSnapshot || rootToMove == null)
            {
                return Vector3.zero;
            }

            return rootToMove.position - lastLinkedClampRootPosition;
        }

        /// <summary>
        /// Records the wall root's pose and the clamp root's position only when both surfaces are
        /// attached; otherwise the snapshot is marked invalid.
        /// </summary>
        private void CaptureLinkedRootSnapshot()
        {
            if (wallSurface == null || roofSurface == null)
            {
                hasLinkedRootSnapshot = false;
                return;
            }

            Transform wallRoot = GetSurfaceRoot(wallSurface);
            if (wallRoot == null)
            {
                hasLinkedRootSnapshot = false;
                return;
            }

            lastLinkedWallRootPosition = wallRoot.position;
            lastLinkedWallRootRotation = wallRoot.rotation;
            lastLinkedClampRootPosition = rootToMove != null ? rootToMove.position : transform.position;
            hasLinkedRootSnapshot = true;
        }

        /// <summary>
        /// A surface's root is its owning product's transform, or else the top of its hierarchy.
        /// </summary>
        private static Transform GetSurfaceRoot(SmartClampSurfaceMetadata surface)
        {
            if (surface == null)
            {
                return null;
            }

            ProductController product = surface.OwnerProductController;
            return product != null ? product.transform : surface.transform.root;
        }

        /// <summary>
        /// A surface stays usable only while it is enabled and clampable.
        /// </summary>
        private static bool IsSurfaceUsable(SmartClampSurfaceMetadata surface)
        {
            return surface != null && surface.isActiveAndEnabled && surface.clampable;
        }

        /// <summary>
        /// For an unattached clamp, SmartClampMath limits the drag so the root stays above the
        /// floor; fails without a root.
        /// </summary>
        private bool TryConstrainRootMoveAboveFloor(Vector3 requestedOffset, out Vector3 constrainedOffset)
        {
            constrainedOffset = requestedOffset;
            Transform clampRoot = GetClampRoot();
            return clampRoot != null &&
                   SmartClampMath.TryConstrainMoveAboveFloor(
                       clampRoot.position.y,
                       requestedOffset,
                       FloorPlaneY,
                       out constrainedOffset);
        }

        /// <summary>
        /// Tests the root where it is now with the same rule as a placement.
        /// </summary>
        private bool IsClampRootUnsafelyBelowFloor()
        {
            Transform clampRoot = GetClampRoot();
            return clampRoot != null &&
                   this.IsClampRootPlacementUnsafelyBelowFloor(clampRoot.position, out _);
        }

        private static bool IsBelowFloor(Vector3 position)
        {
            return SmartClampMath.IsBelowFloor(position.y, FloorPlaneY, FloorContactTolerance);
        }

        /// <summary>
        /// Passes the move from the current root to the target on, so the product bounds can be
        /// shifted to the target before testing.
        /// </summary>
        private bool IsClampRootPlacementUnsafelyBelowFloor(Vector3 targetRootPosition, out string failureReason)
        {
            Transform clampRoot = GetClampRoot();
            if (clampRoot == null)
            {
                failureReason = string.Empty;
                return false;
            }

            Vector3 productBoundsOffset = targetRootPosition - clampRoot.position;

            return IsClampRootPlacementUnsafelyBelowFloor(clampRoot, targetRootPosition, productBoundsOffset, out failureReason);
        }

        /// <summary>
        /// A target above the floor is fine. Below it, a root with a product is accepted if it is
        /// at most 5 cm below and its shifted bounds stay within 1 mm of the floor. Example: root y
        /// −0.03 with bounds min −0.0005 passes, root y −0.06 fails. A root without a product fails
        /// whenever it is below the floor.
        /// </summary>
        private static bool IsClampRootPlacementUnsafelyBelowFloor(Transform clampRoot, Vector3 targetRootPosition, Vector3 productBoundsOffset, out string failureReason)
        {
            failureReason = string.Empty;
            if (!IsBelowFloor(targetRootPosition))
            {
                return false;
            }

            ProductController product = GetProductControllerForRoot(clampRoot);
            if (product != null)
            {
                Bounds bounds = product.ColliderBounds;
                bounds.center += productBoundsOffset;
                if (targetRootPosition.y >= -ClampRootAttachmentFloorAllowance &&
                    bounds.min.y >= -FloorContactTolerance)
                {
                    return false;
                }

                failureReason = string.Format(
                    "clamp root would be below the floor (root y {0:0.000}, bounds min y {1:0.000}).",
                    targetRootPosition.y,
                    bounds.min.y);
                return true;
            }

            failureReason = string.Format("clamp root would be below the floor (root y {0:0.000}).", targetRootPosition.y);
            return true;
        }

        /// <summary>
        /// Makes sure rootToMove is set before returning it.
        /// </summary>
        private Transform GetClampRoot()
        {
            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            return rootToMove;
        }

        /// <summary>
        /// Treats the current wall state as the state before recovery, for the attachment event.
        /// </summary>
        private bool RecoverRootFromBelowFloor()
        {
            return RecoverRootFromBelowFloor(wallSurface != null);
        }

        /// <summary>
        /// Drops both attachments and brings the clamp back above the floor: with a height pivot
        /// the root goes to the floor and the pivot keeps the previous height, otherwise the
        /// rotation is reset and the root lifted. Returns whether anything was attached.
        /// </summary>
        private bool RecoverRootFromBelowFloor(bool wasWallAttached)
        {
            bool hadAttachment = wallSurface != null || roofSurface != null;
            Vector3 preservedHeightPosition = freeHeightPivot != null
                ? freeHeightPivot.position
                : Vector3.zero;

            wallSurface = null;
            roofSurface = null;
            hasLinkedRootSnapshot = false;
            ResetFixedRoofReanchorFailureCount();
            if (freeHeightPivot != null)
            {
                RebaseToFreeHeightMode(preservedHeightPosition);
            }
            else
            {
                ResetToUnattachedRotation();
                MoveClampRootToFloorPlane();
            }

            NotifyWallAttachmentChanged(wasWallAttached);
            ReconcileSurfaceStackingSuppression();
            return hadAttachment;
        }

        /// <summary>
        /// Lifts the root by whichever is larger, the depth of its product bounds below the floor
        /// or the depth of the root itself. Example: bounds min −0.03 with root y −0.01 lifts 0.03
        /// m; nothing below the 1 mm tolerance lifts nothing.
        /// </summary>
        private void MoveClampRootToFloorPlane()
        {
            Transform clampRoot = GetClampRoot();
            if (clampRoot == null)
            {
                return;
            }

            float correction = 0f;
            ProductController product = GetProductControllerForRoot(clampRoot);
            if (product != null)
            {
                Bounds bounds = product.ColliderBounds;
                if (bounds.min.y < -FloorContactTolerance)
                {
                    correction = -bounds.min.y;
                }
            }

            if (clampRoot.position.y < -FloorContactTolerance)
            {
                correction = Mathf.Max(correction, -clampRoot.position.y);
            }

            if (correction <= 0f)
            {
                return;
            }

            Vector3 position = clampRoot.position;
            position.y += correction;
            clampRoot.position = position;
        }

        /// <summary>
        /// Detaches both ends. When a wall was attached and a height pivot exists, the clamp
        /// switches to free-height mode at the same visual height; otherwise the rotation is reset.
        /// Either way the root is lifted out of the floor. Returns whether anything was attached.
        /// </summary>
        private bool ClearWallAttachment()
        {
            bool wasWallAttached = wallSurface != null;
            bool hadAttachment = wallSurface != null || roofSurface != null;
            Vector3 preservedHeightPosition = freeHeightPivot != null
                ? freeHeightPivot.position
                : Vector3.zero;

            wallSurface = null;
            roofSurface = null;
            hasLinkedRootSnapshot = false;
            ResetFixedRoofReanchorFailureCount();
            if (hadAttachment)
            {
                if (wasWallAttached && freeHeightPivot != null)
                {
                    RebaseToFreeHeightMode(preservedHeightPosition);
                }
                else
                {
                    ResetToUnattachedRotation();
                }

                MoveClampRootToFloorPlane();
            }

            NotifyWallAttachmentChanged(wasWallAttached);
            ReconcileSurfaceStackingSuppression();
            return hadAttachment;
        }

        /// <summary>
        /// Raises the event only when attachment actually changed.
        /// </summary>
        private void NotifyWallAttachmentChanged(bool wasWallAttached)
        {
            bool isWallAttached = HasWallAttachment;
            if (wasWallAttached != isWallAttached)
            {
                WallAttachmentChanged?.Invoke(isWallAttached);
            }
        }

        /// <summary>
        /// Stops suppressing stacking for products that are no longer the wall or roof owner,
        /// removing destroyed ones without a call, then suppresses the current owners. The set
        /// therefore always matches the current attachment.
        /// </summary>
        private void ReconcileSurfaceStackingSuppression()
        {
            ProductController wallProduct = wallSurface != null ? wallSurface.OwnerProductController : null;
            ProductController roofProduct = roofSurface != null ? roofSurface.OwnerProductController : null;

            if (suppressedSurfaceProducts.Count > 0)
            {
                List<ProductController> staleProducts = null;
                foreach (ProductController suppressedProduct in suppressedSurfaceProducts)
                {
                    if (suppressedProduct != wallProduct && suppressedProduct != roofProduct)
                    {
                        staleProducts ??= new List<ProductController>();
                        staleProducts.Add(suppressedProduct);
                    }
                }

                if (staleProducts != null)
                {
                    for (int i = 0; i < staleProducts.Count; i++)
                    {
                        if (staleProducts[i] != null)
                        {
                            staleProducts[i].SetSmartClampStackingSuppressed(false);
                        }

                        suppressedSurfaceProducts.Remove(staleProducts[i]);
                    }
                }
            }

            ApplySurfaceStackingSuppression(wallProduct);
            ApplySurfaceStackingSuppression(roofProduct);
        }

        /// <summary>
        /// HashSet.Add returning true means the product was not yet suppressed, so the setter is
        /// called only once per product.
        /// </summary>
        private void ApplySurfaceStackingSuppression(ProductController product)
        {
            if (product == null)
            {
                return;
            }

            if (suppressedSurfaceProducts.Add(product))
            {
                product.SetSmartClampStackingSuppressed(true);
            }
        }

        /// <summary>
        /// Moves the root's height onto the height pivot: the rotation is reset and the root set to
        /// floor height, then the pivot's local y is set to the preserved world height in the
        /// root's new space, at least DefaultMinHeight. Example: a pivot at world y 0.8 over an
        /// unrotated, unscaled root gives local y 0.8. The rotation reset comes first because the
        /// conversion depends on it.
        /// </summary>
        private void RebaseToFreeHeightMode(Vector3 preservedFreeHeightWorldPosition)
        {
            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            if (rootToMove == null || freeHeightPivot == null)
            {
                ResetToUnattachedRotation();
                return;
            }

            ResetToUnattachedRotation();
            // Drop the root onto the floor plane and keep the clamp's height on the height pivot.
            Vector3 rootPosition = rootToMove.position;
            rootPosition.y = FloorPlaneY;
            rootToMove.position = rootPosition;

            Vector3 heightPosition = freeHeightPivot.localPosition;
            heightPosition.y = Mathf.Max(
                ProductControllerOptionSmartClampFreeHeight.DefaultMinHeight,
                rootToMove.InverseTransformPoint(preservedFreeHeightWorldPosition).y);
            freeHeightPivot.localPosition = heightPosition;
        }

        private void ResetToUnattachedRotation()
        {
            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            if (rootToMove != null)
            {
                if (resetUnattachedLocalRotation)
                {
                    rootToMove.localRotation = Quaternion.identity;
                }
                else
                {
                    rootToMove.rotation = unattachedRotation;
                }
            }
        }

        /// <summary>
        /// Runs once per instance, so later calls keep the first rotation seen.
        /// </summary>
        private void RecordUnattachedRotation()
        {
            if (hasRecordedUnattachedRotation)
            {
                return;
            }

            if (rootToMove == null)
            {
                rootToMove = transform;
            }

            if (rootToMove != null)
            {
                unattachedRotation = rootToMove.rotation;
                hasRecordedUnattachedRotation = true;
            }
        }

        /// <summary>
        /// Fits each attached end's jaw to that surface's thickness, when jaw fitting is enabled.
        /// </summary>
        private void ApplyJawFit()
        {
            if (!enableJawFit)
            {
                return;
            }

            VariantBinding active = GetActiveVariant();
            if (active == null)
            {
                return;
            }

            if (wallSurface != null)
            {
                FitJaw(active.wallFixedFaceMarker, active.wallMovableFaceMarker, active.wallMovableFaceTransform, wallSurface.thickness);
            }

            if (roofSurface != null)
            {
                FitJaw(active.roofFixedFaceMarker, active.roofMovableFaceMarker, active.roofMovableFaceTransform, roofSurface.thickness);
            }
        }

        /// <summary>
        /// Slides the movable face along the marker axis by the difference between the target
        /// opening and the current span. Example: a span of 0.03 and a thickness of 0.02 move it
        /// 0.01 m toward the fixed face. A marker that does not move with the face is shifted as
        /// well, so later spans read the new opening.
        /// </summary>
        private static void FitJaw(Transform fixedMarker, Transform movableMarker, Transform movableFaceTransform, float targetOpening)
        {
            if (fixedMarker == null || movableMarker == null || movableFaceTransform == null || targetOpening <= 0f)
            {
                return;
            }

            Vector3 markerVector = movableMarker.position - fixedMarker.position;
            float markerSpan = markerVector.magnitude;
            if (markerSpan <= DirectionEpsilon)
            {
                return;
            }

            Vector3 correction = markerVector.normalized * (targetOpening - markerSpan);
            movableFaceTransform.position += correction;

            if (movableMarker != movableFaceTransform && !movableMarker.IsChildOf(movableFaceTransform))
            {
                movableMarker.position += correction;
            }
        }

        /// <summary>
        /// An id without a binding falls back to the first variant; only roots matching the final
        /// id stay active.
        /// </summary>
        private void SetActiveVariant(SmartClampVariantId variantId)
        {
            if (!HasVariant(variantId) && variants != null && variants.Length > 0)
            {
                variantId = variants[0].variantId;
            }

            activeVariantId = variantId;
            if (variants == null)
            {
                return;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding != null && binding.root != null)
                {
                    binding.root.SetActive(binding.variantId == variantId);
                }
            }
        }

        /// <summary>
        /// Returns the binding for the active id, or the first binding as fallback, or null when
        /// there are none.
        /// </summary>
        private VariantBinding GetActiveVariant()
        {
            if (variants == null)
            {
                return null;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding != null && binding.variantId == activeVariantId)
                {
                    return binding;
                }
            }

            return variants.Length == 0 ? null : variants[0];
        }

        /// <summary>
        /// Nearest surface of the role within range, skipping surfaces inside this clamp, other
        /// kinds or ids, incompatible kinds and poses below the floor. Walls are projected onto
        /// their top only. The list is scanned backwards and only a strictly closer pose replaces
        /// the best, so among equal distances the later entry in the list wins.
        /// </summary>
        private bool TryFindClosestSurface(
            SmartClampSurfaceRole role,
            SmartClampSurfaceKind? requiredPairKind,
            Vector3 worldPoint,
            float maxAttachDistance,
            out SmartClampPose bestPose,
            SmartClampSurfaceKind? requiredSurfaceKind = default,
            string requiredSceneProductId = null,
            bool requireSceneProductId = false,
            string requiredSurfaceId = null,
            bool requireSurfaceId = false)
        {
            bestPose = default;
            bool found = false;
            float maxDistanceSq = maxAttachDistance * maxAttachDistance;
            IReadOnlyList<SmartClampSurfaceMetadata> surfaces = SmartClampSurfaceMetadata.Surfaces;
            for (int i = surfaces.Count - 1; i >= 0; i--)
            {
                SmartClampSurfaceMetadata surface = surfaces[i];
                if (surface == null ||
                    surface.role != role ||
                    surface.transform.IsChildOf(transform))
                {
                    continue;
                }

                if (requiredSurfaceKind.HasValue && surface.kind != requiredSurfaceKind.Value)
                {
                    continue;
                }

                if (requireSceneProductId &&
                    !string.Equals(
                        surface.OwnerSceneProductId,
                        requiredSceneProductId,
                        StringComparison.Ordinal))
                {
                    continue;
                }

                if (requireSurfaceId &&
                    !string.Equals(surface.SurfaceId, requiredSurfaceId, StringComparison.Ordinal))
                {
                    continue;
                }

                if (role == SmartClampSurfaceRole.Wall && !IsWallCompatible(surface.kind))
                {
                    continue;
                }

                if (role == SmartClampSurfaceRole.Roof &&
                    requiredPairKind.HasValue &&
                    !IsRoofCompatible(requiredPairKind.Value, surface.kind))
                {
                    continue;
                }

                bool wallTopOnly = role == SmartClampSurfaceRole.Wall;
                if (!surface.TryProject(worldPoint, out SmartClampPose pose, wallTopOnly))
                {
                    continue;
                }

                if (pose.sqrDistance > maxDistanceSq ||
                    !ValidateSurfacePoseAboveFloor(pose, role.ToString().ToLowerInvariant(), out _))
                {
                    continue;
                }

                if (!found || pose.sqrDistance < bestPose.sqrDistance)
                {
                    bestPose = pose;
                    found = true;
                }
            }

            return found;
        }

        private bool TryFindSurfaceAtPosition(
            SmartClampSurfaceRole role,
            SmartClampSurfaceKind kind,
            float normalizedPosition,
            out SmartClampPose pose)
        {
            // The overload without identity filters.
            return TryFindSurfaceAtPosition(role, kind, normalizedPosition, null, false, null, false, out pose);
        }

        /// <summary>
        /// First surface in list order that matches role, kind, ids and compatibility, and whose
        /// pose at the parameter is above the floor; distance plays no part.
        /// </summary>
        private bool TryFindSurfaceAtPosition(
            SmartClampSurfaceRole role,
            SmartClampSurfaceKind kind,
            float normalizedPosition,
            string requiredSceneProductId,
            bool requireSceneProductId,
            string requiredSurfaceId,
            bool requireSurfaceId,
            out SmartClampPose pose)
        {
            pose = default;
            IReadOnlyList<SmartClampSurfaceMetadata> surfaces = SmartClampSurfaceMetadata.Surfaces;
            for (int i = 0; i < surfaces.Count; i++)
            {
                SmartClampSurfaceMetadata surface = surfaces[i];
                if (surface == null || surface.role != role || surface.kind != kind)
                {
                    continue;
                }

                if (requireSceneProductId &&
                    !string.Equals(
                        surface.OwnerSceneProductId,
                        requiredSceneProductId,
                        StringComparison.Ordinal))
                {
                    continue;
                }

                if (requireSurfaceId &&
                    !string.Equals(surface.SurfaceId, requiredSurfaceId, StringComparison.Ordinal))
                {
                    continue;
                }

                if (role == SmartClampSurfaceRole.Wall && !IsWallCompatible(surface.kind))
                {
                    continue;
                }

                if (role == SmartClampSurfaceRole.Roof &&
                    wallSurface != null &&
                    !IsRoofCompatible(wallSurface.kind, surface.kind))
                {
                    continue;
                }

                if (surface.TryEvaluate(normalizedPosition, out pose) &&
                    ValidateSurfacePoseAboveFloor(pose, role.ToString().ToLowerInvariant(), out _))
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetSurfaceSceneProductId(SmartClampSurfaceMetadata surface)
        {
            return surface != null ? surface.OwnerSceneProductId : string.Empty;
        }

        private static string GetSurfaceId(SmartClampSurfaceMetadata surface)
        {
            return surface != null ? surface.SurfaceId : string.Empty;
        }

        /// <summary>
        /// Roof searches start from the active roof socket, or from the controller's position when
        /// there is none.
        /// </summary>
        private Vector3 GetActiveRoofQueryPosition()
        {
            VariantBinding active = GetActiveVariant();
            return active != null && active.roofSocket != null
                ? active.roofSocket.position
                : transform.position;
        }

        /// <summary>
        /// Prefers the first configured variant for this wall kind, otherwise the utility's default
        /// wall-only id.
        /// </summary>
        private SmartClampVariantId GetWallOnlyVariant(SmartClampSurfaceKind wallKind)
        {
            return TryFindFirstVariantForWall(wallKind, out SmartClampVariantId variantId)
                ? variantId
                : SmartClampVariantUtility.GetWallOnlyVariant(wallKind);
        }

        /// <summary>
        /// Uses the pair variant when it is configured, otherwise a wall-only variant for the wall
        /// kind.
        /// </summary>
        private SmartClampVariantId GetCompatibleVariant(SmartClampSurfaceKind wallKind, SmartClampSurfaceKind roofKind)
        {
            SmartClampVariantId variant = SmartClampVariantUtility.GetVariant(wallKind, roofKind);
            return HasVariant(variant) ? variant : GetWallOnlyVariant(wallKind);
        }

        /// <summary>
        /// Without the limit every wall kind is accepted.
        /// </summary>
        private bool IsWallCompatible(SmartClampSurfaceKind wallKind)
        {
            return !limitToConfiguredVariants || TryFindFirstVariantForWall(wallKind, out _);
        }

        /// <summary>
        /// The id GetVariant returns for the pair must lie between zero and ELBToELB, and with the
        /// limit a binding for it must exist.
        /// </summary>
        private bool IsRoofCompatible(SmartClampSurfaceKind wallKind, SmartClampSurfaceKind roofKind)
        {
            SmartClampVariantId variant = SmartClampVariantUtility.GetVariant(wallKind, roofKind);
            return (int)variant >= 0 && (int)variant <= (int)SmartClampVariantId.ELBToELB && (!limitToConfiguredVariants || HasVariant(variant));
        }

        /// <summary>
        /// Scans the bindings in order for one whose wall kind matches; the default wall-only id is
        /// returned when none does.
        /// </summary>
        private bool TryFindFirstVariantForWall(SmartClampSurfaceKind wallKind, out SmartClampVariantId variantId)
        {
            variantId = SmartClampVariantUtility.GetWallOnlyVariant(wallKind);
            if (variants == null)
            {
                return false;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding != null && SmartClampVariantUtility.GetWallKind(binding.variantId) == wallKind)
                {
                    variantId = binding.variantId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any binding has this id.
        /// </summary>
        private bool HasVariant(SmartClampVariantId variantId)
        {
            if (variants == null)
            {
                return false;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding != null && binding.variantId == variantId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills every unassigned marker by exact child name under the variant root, and each
        /// movable face transform with the renderer nearest its marker. Assigned references are
        /// kept.
        /// </summary>
        public void ResolveVariantMarkers()
        {
            if (variants == null)
            {
                return;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding == null || binding.root == null)
                {
                    continue;
                }

                Transform root = binding.root.transform;
                binding.wallSocket = binding.wallSocket != null ? binding.wallSocket : FindChild(root, "CLAMP_SOCKET_WALL_TOP_CENTER");
                binding.roofSocket = binding.roofSocket != null ? binding.roofSocket : FindChild(root, "CLAMP_SOCKET_ROOF_EDGE_CENTER");
                binding.wallAxis = binding.wallAxis != null ? binding.wallAxis : FindChild(root, "CLAMP_AXIS_WALL_HORIZONTAL");
                binding.roofAxis = binding.roofAxis != null ? binding.roofAxis : FindChild(root, "CLAMP_AXIS_ROOF_INSERTION");
                binding.wallFixedFaceMarker = binding.wallFixedFaceMarker != null ? binding.wallFixedFaceMarker : FindChild(root, "CLAMP_GRIP_WALL_FIXED_FACE");
                binding.wallMovableFaceMarker = binding.wallMovableFaceMarker != null ? binding.wallMovableFaceMarker : FindChild(root, "CLAMP_GRIP_WALL_MOVABLE_FACE");
                binding.roofFixedFaceMarker = binding.roofFixedFaceMarker != null ? binding.roofFixedFaceMarker : FindChild(root, "CLAMP_GRIP_ROOF_FIXED_FACE");
                binding.roofMovableFaceMarker = binding.roofMovableFaceMarker != null ? binding.roofMovableFaceMarker : FindChild(root, "CLAMP_GRIP_ROOF_MOVABLE_FACE");
                binding.wallMovableFaceTransform = binding.wallMovableFaceTransform != null ? binding.wallMovableFaceTransform : FindNearestRendererTransform(root, binding.wallMovableFaceMarker);
                binding.roofMovableFaceTransform = binding.roofMovableFaceTransform != null ? binding.roofMovableFaceTransform : FindNearestRendererTransform(root, binding.roofMovableFaceMarker);
            }
        }

        /// <summary>
        /// Sets each ELB-wall variant root's local rotation to the configured yaw, once; this
        /// replaces, rather than adds to, any rotation set on those roots.
        /// </summary>
        private void ApplyVariantGeometryCorrections()
        {
            if (hasAppliedVariantGeometryCorrections || !applyElbGeometryYawCorrection || variants == null || Mathf.Abs(elbGeometryYawCorrectionDegrees) <= DirectionEpsilon)
            {
                return;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                VariantBinding binding = variants[i];
                if (binding == null || binding.root == null)
                {
                    continue;
                }

                if (SmartClampVariantUtility.GetWallKind(binding.variantId) != SmartClampSurfaceKind.ELB)
                {
                    continue;
                }

                binding.root.transform.localRotation = Quaternion.AngleAxis(elbGeometryYawCorrectionDegrees, Vector3.up);
            }

            hasAppliedVariantGeometryCorrections = true;
        }

        /// <summary>
        /// Depth-first search including inactive children, exact and case-sensitive; the first
        /// match wins and the root itself is included.
        /// </summary>
        private static Transform FindChild(Transform root, string name)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                if (string.Equals(transforms[i].name, name, StringComparison.Ordinal))
                {
                    return transforms[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the renderer whose world bounds lie closest to the marker; a distance of zero
        /// means the marker is inside the bounds. Near-ties within 1e-6 go to the renderer whose
        /// centre is closer. Particle renderers are ignored.
        /// </summary>
        private static Transform FindNearestRendererTransform(Transform root, Transform marker)
        {
            if (root == null || marker == null)
            {
                return null;
            }

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            Transform best = null;
            float bestMarkerDistanceSq = float.MaxValue;
            float bestCenterDistanceSq = float.MaxValue;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                Bounds bounds = renderer.bounds;
                float markerDistanceSq = bounds.SqrDistance(marker.position);
                float centerDistanceSq = (bounds.center - marker.position).sqrMagnitude;
                if (markerDistanceSq + DirectionEpsilon < bestMarkerDistanceSq ||
                    (Mathf.Abs(markerDistanceSq - bestMarkerDistanceSq) <= DirectionEpsilon && centerDistanceSq < bestCenterDistanceSq))
                {
                    best = renderer.transform;
                    bestMarkerDistanceSq = markerDistanceSq;
                    bestCenterDistanceSq = centerDistanceSq;
                }
            }

            return best;
        }
    }
}
