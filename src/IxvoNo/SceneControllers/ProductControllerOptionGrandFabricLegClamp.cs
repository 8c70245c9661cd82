/*
 * Drives a clamp accessory that clips onto a host wall through a sibling clip-on option, choosing
 * which head option (Left, Middle or Right) to show and correcting the clamp's pose each frame.
 * Update hides the clamp on ineligible hosts and asks the host's leg raiser to raise. LateUpdate
 * clamps the clip position to the span between the host's two upright legs, picks the head and
 * moves the root. Host-dependent values (travel limits, face depth, leg stance side) are cached
 * per host transform and recomputed only when the attached host changes. Heads map to Options by
 * the integer value of GrandFabricLegClampHead, so Options must be ordered to match.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers {
    [AddComponentMenu("")]
    public class ProductControllerOptionGrandFabricLegClamp : ProductControllerOptionOptions {
        [Tooltip("When the clip-on option is enabled, pick the clamp head from the clip position "
                 + "automatically and ignore the manual selection.")]
        public bool AutoFromClipPosition = true;

        [Tooltip("Sibling clip-on option that supplies the normalised position. Auto-resolved from this "
                 + "GameObject when left empty.")]
        public ProductControllerOptionClipOn ClipOn;

        /// <summary>
        /// Zone boundaries on the normalised clip position, passed to
        /// GrandFabricLegClampMath.ResolveHeadFromNormalizedPosition by the no-legs branch of
        /// LateUpdate and by EvaluateAutoHead.
        /// </summary>
        [Range(0f, 1f)] public float LeftZoneMax = 1f / 3f;
        [Range(0f, 1f)] public float RightZoneMin = 2f / 3f;

        /// <summary>
        /// Together with lastAppliedAutoHead, records the head last pushed in auto mode, so
        /// ApplyHead runs only when the resolved head changes. Update clears it whenever auto is
        /// off.
        /// </summary>
        private bool hasAppliedAutoHead;
        private GrandFabricLegClampHead lastAppliedAutoHead;
        /// <summary>
        /// Renderer visibility last written by UpdateHostEligibilityVisibility. Frames with no
        /// change skip the renderer loop.
        /// </summary>
        private bool hiddenForIneligibleHost;
        /// <summary>
        /// Host for which the travel limits, face depth and stance Z below were computed. A
        /// different attached host triggers recomputation.
        /// </summary>
        private Transform travelHost;
        private bool hasTravelLimits;
        private float travelMinLocalX;
        private float travelMaxLocalX;
        private float hostFaceAbsZ;
        /// <summary>
        /// Host-local Z midpoint of the left leg's mesh centres, or -1 when the leg or its meshes
        /// are missing. Only its sign is used, to tell which side of the host the legs stand on.
        /// </summary>
        private float hostStanceZ;

        /// <summary>
        /// Host-local X tolerance within which the clamped position counts as touching a travel
        /// end.
        /// </summary>
        private const float EdgeContactEpsilon = 0.005f;

        /// <summary>
        /// Host last seen by RequestHostRaiseWhileAttached, so GetComponentInParent runs only when
        /// the host changes.
        /// </summary>
        private Transform raiseHost;
        private OutdoorLegRaiser hostRaiser;

        /// <summary>Name of the bracket riding each upright raiser.</summary>
        public const string BracketName = "Expand Grandfabric Clampaccessory";

        /// <summary>Middle-head embedment into the host face, metres.</summary>
        private const float MiddleSeatEmbed = 0.002f;

        protected override void Awake() {
            base.Awake();
            // ResolveClipOn is also called on every per-frame path, so a clip-on found after Awake
            // still gets the filter and width override.
            ResolveClipOn();
        }

        /// <summary>
        /// Finds the sibling clip-on when none is assigned and configures it. A TargetFilter
        /// already set on the clip-on is left in place.
        /// </summary>
        private ProductControllerOptionClipOn ResolveClipOn() {
            if (ClipOn == null)
                ClipOn = GetComponent<ProductControllerOptionClipOn>();
            // Gate the clip-on pick to eligible hosts: plain straight-wall pieces with a
            // height the raisers can cover.
            if (ClipOn != null && ClipOn.TargetFilter == null)
                ClipOn.TargetFilter = IsEligibleHostTarget;
            // The clamp's own length runs along the host's X axis and defines the travel
            // strip; capping it to the host width would shrink that strip.
            if (ClipOn != null && ClipOn.ClampToTargetWidth)
                ClipOn.ClampToTargetWidth = false;
            return ClipOn;
        }

        /// <summary>Host criterion: a plain straight wall with a height the raisers can cover.</summary>
        private static bool IsEligibleHostTarget(ProductControllerClipOnTarget target) {
            if (target == null)
                return false;
            string wallName = target.transform.name;
            if (!GrandFabricLegClampMath.IsStraightWallName(wallName))
                return false;
            // A host resizable along Y is judged by its current size. Otherwise the height is
            // parsed from the wall name, and a name without a parseable height is rejected.
            var resizable = target.GetComponent<IResizable>();
            if (resizable != null && resizable.IsAxisResizable(Axis.y))
                return GrandFabricLegClampMath.IsHostHeightEligible(resizable.GetAxisSize(Axis.y).Value);
            return GrandFabricLegClampMath.TryParseWallHeightMeters(wallName, out float heightMeters)
                   && GrandFabricLegClampMath.IsHostHeightEligible(heightMeters);
        }

        /// <summary>
        /// Needs AutoFromClipPosition set and the clip-on present and switched on. Attachment to a
        /// host is not required here.
        /// </summary>
        public bool IsAutoActive {
            get {
                var clipOn = ResolveClipOn();
                return AutoFromClipPosition && clipOn != null && clipOn.ValueBool;
            }
        }

        protected override void Update() {
            base.Update();

            // Clearing the flag whenever auto is off makes the next auto frame call ApplyHead even
            // if the head equals the one applied before.
            if (!IsAutoActive)
                hasAppliedAutoHead = false;

            UpdateHostEligibilityVisibility();
            RequestHostRaiseWhileAttached();
        }

        private void LateUpdate() {
            ApplyTravelLimitsAndAutoHead();
        }

        /// <summary>
        /// While attached to a host, asks the host's leg raiser to raise for this frame.
        /// </summary>
        private void RequestHostRaiseWhileAttached() {
            // The host counts only while the clip-on is on and attached.
            var clipOn = ResolveClipOn();
            Transform host = clipOn != null
                              && clipOn.ValueBool
                              && clipOn.AttachedTarget != null
                                  ? clipOn.AttachedTarget.transform
                                  : null;
            // Detaching drops the cached raiser, so reattaching to the same host looks it up
            // again.
            if (host == null) {
                raiseHost = null;
                hostRaiser = null;
                return;
            }
            if (host != raiseHost) {
                raiseHost = host;
                hostRaiser = host.GetComponentInParent<OutdoorLegRaiser>();
            }
            // The request covers one frame, so it is repeated on every Update while attached.
            if (hostRaiser != null)
                hostRaiser.RequestExternalRaiseThisFrame();
        }

        /// <summary>
        /// Clamps the clip position's local X to the host's upright span and shifts the
        /// clamp laterally by the same amount; re-applies the auto head on every change of
        /// the clamped position. Runs in LateUpdate, after every clip-handling Update, so the
        /// correction is not overwritten by the drag controller.
        /// </summary>
        private void ApplyTravelLimitsAndAutoHead() {
            var clipOn = ResolveClipOn();
            // No correction runs unless the clip-on is on, attached and has a clip point.
            if (clipOn == null || !clipOn.ValueBool || clipOn.AttachedTarget == null || clipOn.ClipPoint == null)
                return;

            Transform host = clipOn.AttachedTarget.transform;
            if (host != travelHost) {
                travelHost = host;
                // The cached values hold until a different host is attached. Later changes to the
                // same host's legs or paths are not picked up.
                hasTravelLimits = TryResolveTravelLimits(host, out travelMinLocalX, out travelMaxLocalX);
                hostFaceAbsZ = ResolveFaceAbsZ(clipOn.AttachedTarget);
                Transform leftLeg = host.Find("OutdoorLegLeft");
                hostStanceZ = leftLeg != null
                              ? ResolveHostLegStanceZ(host, leftLeg)
                              : -1f;
            }

            // Clip point in host space: X runs along the travel strip between the legs, and the
            // sign of Z gives the side of the host's local Z=0 plane.
            Vector3 localFace = host.InverseTransformPoint(clipOn.ClipPoint.position);
            float clampedX = localFace.x;
            if (hasTravelLimits)
                clampedX = Mathf.Clamp(localFace.x, travelMinLocalX, travelMaxLocalX);

            bool auto = AutoFromClipPosition && clipOn.ValueBool;
            GrandFabricLegClampHead head;
            if (!auto) {
                // Manual mode: the currently selected option decides the head.
                head = ResolveCurrentHead();
            } else if (hasTravelLimits) {
                // Hard stops: at a travel end the clamp takes that end's head.
                bool leftStance = Mathf.Sign(localFace.z) == Mathf.Sign(hostStanceZ);
                // Mathf.Sign returns 1 for zero, so a clip or stance exactly on Z=0 counts as
                // positive. On the stance side the min end takes Left; on the other side the two
                // ends swap.
                var minEndHead = leftStance
                                     ? GrandFabricLegClampHead.Left
                                     : GrandFabricLegClampHead.Right;
                var maxEndHead = leftStance
                                     ? GrandFabricLegClampHead.Right
                                     : GrandFabricLegClampHead.Left;
                // Example: with limits -0.8 to 0.8, a clampedX of -0.797 lies within 0.005 of the
                // min and takes minEndHead, 0.0 takes Middle, and 0.8 takes maxEndHead.
                head = clampedX <= travelMinLocalX + EdgeContactEpsilon
                           ? minEndHead
                           : clampedX >= travelMaxLocalX - EdgeContactEpsilon
                               ? maxEndHead
                               : GrandFabricLegClampHead.Middle;
            } else {
                // No readable legs: zone fractions over the contact strip.
                bool onPositiveZFace = localFace.z > 0f;
                // ResolveAutoPosition yields NaN when the target cannot give a normalised
                // position, and that value is passed on unchanged.
                head = GrandFabricLegClampMath.ResolveHeadFromNormalizedPosition(
                    ResolveAutoPosition(), LeftZoneMax, RightZoneMin);
                // On a positive-Z face, Left and Right trade places while Middle is kept.
                if (head != GrandFabricLegClampHead.Middle && onPositiveZFace)
                    head = head == GrandFabricLegClampHead.Left
                               ? GrandFabricLegClampHead.Right
                               : GrandFabricLegClampHead.Left;
            }

            // The edge test is repeated here, so a manually selected end head also docks at a
            // travel end. A Middle head never docks.
            bool atStop = hasTravelLimits && head != GrandFabricLegClampHead.Middle &&
                          (clampedX <= travelMinLocalX + EdgeContactEpsilon ||
                           clampedX >= travelMaxLocalX - EdgeContactEpsilon);

            // Evaluate BEFORE the pose corrections below.
            if (auto) {
                // ApplyHead runs only when the head differs from the last one applied in auto
                // mode.
                if (!hasAppliedAutoHead || lastAppliedAutoHead != head) {
                    ApplyHead(head);
                    hasAppliedAutoHead = true;
                    lastAppliedAutoHead = head;
                }
            }

            // Dock onto the host leg's own bracket when at a travel stop.
            if (atStop && TryDockToHostLegBracket(host,
                                                  clampedX <= travelMinLocalX + EdgeContactEpsilon,
                                                  head,
                                                  localFace.z))
                return;

            // Without a dock, the clamp is pushed along host Z onto the face depth taken from the
            // host's path samples. This needs a non-zero depth and a clip point off the Z=0 plane.
            bool full = hostFaceAbsZ > 0f && !Mathf.Approximately(localFace.z, 0f);
            if (full) {
                float sign = Mathf.Sign(localFace.z);
                // The Middle head is seated by its mesh bounds. End heads, or a Middle head that
                // cannot be seated, move the root by the clip point's Z offset to the face.
                if (head != GrandFabricLegClampHead.Middle ||
                    !TrySeatMiddleHeadOnFace(host, sign)) {
                    // Example: a hostFaceAbsZ of 0.05 and a localFace.z of -0.03 give a targetZ of
                    // -0.05 and a host-local Z shift of -0.02.
                    float targetZ = sign * hostFaceAbsZ;
                    if (!Mathf.Approximately(targetZ, localFace.z)) {
                        Vector3 w = host.TransformVector(new Vector3(0f, 0f, targetZ - localFace.z));
                        // Zeroing world Y keeps the correction horizontal, so the face snap never
                        // changes the clamp's height.
                        w.y = 0f;
                        transform.position += w;
                    }
                }
            }

            // The lateral clamp is applied as the host-local X difference, flattened to horizontal
            // like the Z correction.
            if (hasTravelLimits && !Mathf.Approximately(clampedX, localFace.x)) {
                Vector3 delta = host.TransformVector(new Vector3(clampedX - localFace.x, 0f, 0f));
                delta.y = 0f;
                transform.position += delta;
            }
        }

        /// <summary>
        /// Seats the Middle head's mesh bounds against the host face.
        /// </summary>
        private bool TrySeatMiddleHeadOnFace(Transform host, float faceSign) {
            // Returns false when the Middle option, its object or its mesh is missing, so the
            // caller falls back to the clip-point snap.
            int middleIndex = (int) GrandFabricLegClampHead.Middle;
            if (Options == null || middleIndex >= Options.Length ||
                Options[middleIndex].ActivatingObject == null)
                return false;
            var filter = Options[middleIndex].ActivatingObject.GetComponentInChildren<MeshFilter>(true);
            if (filter == null || filter.sharedMesh == null)
                return false;
            var bounds = filter.sharedMesh.bounds;
            // Maps from the mesh's local space into host space, so each corner of the bounds box
            // can be measured in host Z.
            var toHost = host.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            float barMinZ = float.MaxValue;
            float barMaxZ = float.MinValue;
            // Bits 0, 1 and 2 of i pick the sign of the X, Y and Z extent, enumerating all eight
            // corners of the bounds box.
            for (int i = 0; i < 8; i++) {
                Vector3 c = bounds.center + Vector3.Scale(bounds.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                float z = toHost.MultiplyPoint3x4(c).z;
                barMinZ = Mathf.Min(barMinZ, z);
                barMaxZ = Mathf.Max(barMaxZ, z);
            }
            // Takes the side of the bar that faces the host: the largest Z on a negative face, the
            // smallest on a positive one.
            float outerZ = faceSign < 0f ? barMaxZ : barMinZ;
            // Example: face sign -1, hostFaceAbsZ 0.05 and barMaxZ -0.06 give a target of -0.048
            // and a correction of +0.012, leaving the bar 0.002 into the face.
            float correction = faceSign * (hostFaceAbsZ - MiddleSeatEmbed) - outerZ;
            // Returns true even with nothing to move, so the caller skips the fallback snap.
            if (Mathf.Approximately(correction, 0f))
                return true;
            Vector3 worldDelta = host.TransformVector(new Vector3(0f, 0f, correction));
            worldDelta.y = 0f;
            transform.position += worldDelta;
            return true;
        }

        /// <summary>
        /// Moves and turns the clamp root so the active head's bracket child lands on the bracket
        /// of the host leg at the reached stop. Returns false, letting the caller's face and X
        /// corrections run, when either leg bracket, the head option or its bracket is missing.
        /// </summary>
        private bool TryDockToHostLegBracket(Transform host,
                                             bool atMinStop,
                                             GrandFabricLegClampHead head,
                                             float faceLocalZ) {
            bool leftStance = Mathf.Sign(faceLocalZ) == Mathf.Sign(hostStanceZ);
            // Legs are chosen by their upright X, so the min stop maps to whichever leg has the
            // smaller host-local X.
            Transform hostLeg = ResolveHostLegAt(host, atMinStop);
            Transform opposLeg = ResolveHostLegAt(host, !atMinStop);
            Transform hostBracket = hostLeg != null
                                    ? hostLeg.Find(BracketName)
                                    : null;
            Transform opposBracket = opposLeg != null
                                     ? opposLeg.Find(BracketName)
                                     : null;
            int headIndex = (int) head;
            if (hostBracket == null
                || opposBracket == null
                || Options == null
                || headIndex < 0
                || headIndex >= Options.Length
                || Options[headIndex].ActivatingObject == null)
                return false;
            Transform accBracket = Options[headIndex].ActivatingObject.transform.Find(BracketName);
            if (accBracket == null)
                return false;

            Pose targetBracket;
            // On the stance side the host bracket's pose is used as is. On the other face, the
            // opposite leg's bracket is rotated 180 degrees about the host's up axis around the
            // midpoint of the two brackets, which brings it to this end, turned to the far side.
            if (leftStance)
                targetBracket = new Pose(hostBracket.position, hostBracket.rotation);
            else {
                Vector3 center = (hostBracket.position + opposBracket.position) * 0.5f;
                var mirror = Quaternion.AngleAxis(180f, host.up);
                targetBracket = new Pose(center + mirror * (opposBracket.position - center),
                                         mirror * opposBracket.rotation);
            }
            Pose targetRoot = ComputeDockRootPose(new Pose(transform.position, transform.rotation),
                                                  new Pose(accBracket.position, accBracket.rotation),
                                                  targetBracket);
            // Docking also sets rotation, unlike the face and X corrections, and the caller
            // returns right after it.
            transform.SetPositionAndRotation(targetRoot.position, targetRoot.rotation);
            return true;
        }

        /// <summary>Host-local Z of the host leg's stance strip, from its own meshes.</summary>
        private static float ResolveHostLegStanceZ(Transform host, Transform hostLeg) {
            float minZ = float.MaxValue;
            float maxZ = float.MinValue;
            foreach (var filter in hostLeg.GetComponentsInChildren<MeshFilter>(true)) {
                if (filter.sharedMesh == null)
                    continue;
                var bounds = filter.sharedMesh.bounds;
                Vector3 worldCenter = filter.transform.localToWorldMatrix.MultiplyPoint3x4(bounds.center);
                float localZ = host.InverseTransformPoint(worldCenter).z;
                minZ = Mathf.Min(minZ, localZ);
                maxZ = Mathf.Max(maxZ, localZ);
            }
            // A minZ above maxZ means no leg mesh was found, and -1 then matches the default for a
            // missing leg. Otherwise the result is the midpoint of the extreme centres, not their
            // average.
            return minZ > maxZ
                       ? -1f
                       : (minZ + maxZ) * 0.5f;
        }

        /// <summary>The host leg at its min or max travel end.</summary>
        private Transform ResolveHostLegAt(Transform host, bool atMinStop) {
            float? leftLocalX = ResolveUprightLocalX(host, "OutdoorLegLeft");
            float? rightLocalX = ResolveUprightLocalX(host, "OutdoorLegRight");
            if (!leftLocalX.HasValue || !rightLocalX.HasValue)
                return null;
            // Equal X values count the left leg as the min end.
            bool leftIsMin = leftLocalX.Value <= rightLocalX.Value;
            return host.Find(atMinStop == leftIsMin
                                 ? "OutdoorLegLeft"
                                 : "OutdoorLegRight");
        }

        /// <summary>
        /// Pure pose math: the pose the clamp root must take so the accessory's own
        /// bracket child lands on the host's bracket pose (world space), rotating only
        /// about the vertical axis.
        /// </summary>
        public static Pose ComputeDockRootPose(Pose root, Pose accBracket, Pose hostBracket) {
            // Carries the accessory's forward through the rotation that would turn its bracket
            // onto the host bracket, then keeps only the horizontal part, so the root turns only
            // about world up.
            Vector3 want = hostBracket.rotation * Quaternion.Inverse(accBracket.rotation) * Vector3.forward;
            want.y = 0f;
            // A result with squared horizontal length at most 1e-6 (pointing nearly straight up or
            // down) applies no turn.
            Quaternion delta = want.sqrMagnitude > 1e-6f
                                   ? Quaternion.LookRotation(want.normalized, Vector3.up)
                                   : Quaternion.identity;
            Quaternion rotation = delta * root.rotation;
            // pivot is where the accessory bracket ends up after turning the root about its own
            // position. Translating by hostBracket minus pivot puts that bracket on the host
            // bracket.
            Vector3 pivot = root.position + delta * (accBracket.position - root.position);
            return new Pose(root.position + (hostBracket.position - pivot), rotation);
        }

        /// <summary>
        /// Maps the selected option back to a head by its index in Options. No match, or no
        /// options, yields Middle.
        /// </summary>
        private GrandFabricLegClampHead ResolveCurrentHead() {
            if (Options != null) {
                for (int i = 0; i < Options.Length; i++)
                    if (Options[i].NameKey == currentOption)
                        return (GrandFabricLegClampHead) i;
            }
            return GrandFabricLegClampHead.Middle;
        }

        /// <summary>
        /// Face depth is the largest absolute local Z among the target's path samples. It is 0 when
        /// there are none, which turns the face snap off.
        /// </summary>
        private static float ResolveFaceAbsZ(ProductControllerClipOnTarget target) {
            if (target == null || target.pathSamples == null || target.pathSamples.Length == 0)
                return 0f;
            float absZ = 0f;
            for (int i = 0; i < target.pathSamples.Length; i++) {
                float z = Mathf.Abs(target.pathSamples[i].localPosition.z);
                if (z > absZ)
                    absZ = z;
            }
            return absZ;
        }

        /// <summary>
        /// Resolves the traversable host-local X span for sliding: min/max of the two
        /// host legs' upright mesh-bounds centres. Returns false when the host carries
        /// no readable upright legs.
        /// </summary>
        public static bool TryResolveTravelLimits(Transform host,
                                                  out float minLocalX,
                                                  out float maxLocalX) {
            minLocalX = 0f;
            maxLocalX = 0f;
            float? leftLocalX = ResolveUprightLocalX(host, "OutdoorLegLeft");
            float? rightLocalX = ResolveUprightLocalX(host, "OutdoorLegRight");
            if (!leftLocalX.HasValue || !rightLocalX.HasValue)
                return false;
            // Min and max are taken so the limits hold whichever way the two legs are ordered in
            // X.
            minLocalX = Mathf.Min(leftLocalX.Value, rightLocalX.Value);
            maxLocalX = Mathf.Max(leftLocalX.Value, rightLocalX.Value);
            return true;
        }

        /// <summary>
        /// Uses the first mesh under the named leg whose object name contains "upright" in any
        /// case, including inactive children, and returns its bounds centre's host-local X. Returns
        /// null when the leg or such a mesh is missing.
        /// </summary>
        private static float? ResolveUprightLocalX(Transform host, string legName) {
            Transform leg = host.Find(legName);
            if (leg == null)
                return null;
            foreach (var filter in leg.GetComponentsInChildren<MeshFilter>(true)) {
                if (filter.sharedMesh == null)
                    continue;
                if (filter.name.IndexOf("upright", System.StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                Vector3 worldCenter = filter.transform.localToWorldMatrix.MultiplyPoint3x4(filter.sharedMesh.bounds.center);
                return host.InverseTransformPoint(worldCenter).x;
            }
            return null;
        }

        /// <summary>
        /// Hides every renderer under the clamp, inactive ones included, while it is clipped to a
        /// host that fails the eligibility test, and shows them again once that no longer holds.
        /// </summary>
        private void UpdateHostEligibilityVisibility() {
            var clipOn = ResolveClipOn();
            bool hide = clipOn != null
                        && clipOn.ValueBool
                        && clipOn.AttachedTarget != null
                        && !IsEligibleHostTarget(clipOn.AttachedTarget);
            if (hide == hiddenForIneligibleHost)
                return;
            foreach (var r in GetComponentsInChildren<Renderer>(true))
                r.enabled = !hide;
            hiddenForIneligibleHost = hide;
        }

        /// <summary>
        /// Normalised clip position across the target's width, or NaN when the target, clip point
        /// or lookup is missing.
        /// </summary>
        private float ResolveAutoPosition() {
            var clipOn = ResolveClipOn();
            if (clipOn != null
                && clipOn.AttachedTarget != null
                && clipOn.ClipPoint != null
                && clipOn.AttachedTarget.TryGetNormalizedAlongWidth(clipOn.ClipPoint.position, out float position))
                return position;
            return float.NaN;
        }

        /// <summary>Evaluates and applies the head for the given normalised position.</summary>
        public void EvaluateAutoHead(float normalizedPosition) {
            // Uses only the zone thresholds, with no travel stops or face swap, and shares the
            // last-applied cache with LateUpdate, so a head already applied there is not
            // reapplied.
            var head = GrandFabricLegClampMath.ResolveHeadFromNormalizedPosition(
                normalizedPosition,
                LeftZoneMax,
                RightZoneMin);
            if (hasAppliedAutoHead && lastAppliedAutoHead == head)
                return;
            ApplyHead(head);
            hasAppliedAutoHead = true;
            lastAppliedAutoHead = head;
        }

        /// <summary>Applies the given head without changing auto mode.</summary>
        public void ApplyHead(GrandFabricLegClampHead head) {
            // Heads outside Options are ignored. Otherwise the head's option key becomes the
            // current option and ApplyOption is called.
            int index = (int) head;
            if (Options == null || index < 0 || index >= Options.Length)
                return;
            currentOption = Options[index].NameKey;
            ApplyOption();
        }
    }
}
