/*
 * Keeps two static collections shared by the whole scene: the registered clip-on targets, and a
 * map from each target to the props stuck to it. The closest-target search projects a clip-on's
 * clip point onto every eligible target and keeps the smallest squared distance. Moving a product
 * takes two calls in order: CaptureTargetMatrices before the move, then
 * ApplyTargetTransformToStuckFollowers after it. The second call derives each target's change of
 * transform, hands it to the target's followers, and recurses into the followers' own targets.
 * Unregistering a target drops its followers' entry and notifies them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// Scene-wide registry of clip-on targets: finds the closest target path for a clip-on prop
    /// and carries "stuck" props along when their target's product is moved or rotated.
    /// </summary>
    public static class ClipOnController
    {
        /// <summary>
        /// Compared with squared lengths, so the delta's translation and the shifts of forward and
        /// up may each reach about 0.001 in length and the target still counts as unmoved.
        /// </summary>
        private const float UnmovedEpsilon = 0.000001f;

        /// <summary>
        /// Filled by the target's projection methods; of its fields, this class compares only
        /// sqrDistance.
        /// </summary>
        public struct PathResult
        {
            public ProductControllerClipOnTarget target;
            public Vector3 worldPosition;
            public Vector3 worldNormal;
            public float normalizedPosition;
            public float sqrDistance;
            public float runPosition;
            public float runLength;
            public bool hasFootprintClamp;
            public float footprintMinExtent;
            public float footprintMaxExtent;
        }

        /// <summary>
        /// Walked backwards by the search so that destroyed entries can be removed in place.
        /// </summary>
        private static readonly List<ProductControllerClipOnTarget> targets = new List<ProductControllerClipOnTarget>();
        /// <summary>
        /// A target has a key here only while its list holds at least one follower, because emptied
        /// lists are removed.
        /// </summary>
        private static readonly Dictionary<ProductControllerClipOnTarget, List<ProductControllerOptionClipOn>> stuckFollowers =
            new Dictionary<ProductControllerClipOnTarget, List<ProductControllerOptionClipOn>>();

        public static void Register(ProductControllerClipOnTarget target)
        {
            // Unity's overloaded == also rejects a destroyed component, and the Contains check
            // keeps each target listed once.
            if (target == null || targets.Contains(target))
            {
                return;
            }

            targets.Add(target);
        }

        public static void Unregister(ProductControllerClipOnTarget target)
        {
            // ReferenceEquals, unlike ==, lets a destroyed but still referenced target through, so
            // it can still be removed from the list and the map during teardown.
            if (ReferenceEquals(target, null))
            {
                return;
            }

            targets.Remove(target);

            // Props stuck to a target that went away lose their link; they find a new one on the next resolve.
            if (stuckFollowers.TryGetValue(target, out var followers))
            {
                // The entry is removed before the followers are notified, so any follower that
                // unregisters from this target in response finds nothing left to remove.
                stuckFollowers.Remove(target);
                for (int i = 0; i < followers.Count; i++)
                {
                    if (followers[i] != null)
                    {
                        followers[i].NotifyStuckTargetUnavailable(target);
                    }
                }
            }
        }

        public static bool TryFindClosest(ProductControllerOptionClipOn clipOn, bool limitToMaxAttachDistance, out PathResult result)
        {
            return TryFindClosest(clipOn, null, limitToMaxAttachDistance, out result);
        }

        /// <summary>Like TryFindClosest, but only among the targets of the scene product with the given id.</summary>
        public static bool TryFindClosestOnSceneProduct(ProductControllerOptionClipOn clipOn, string sceneProductId, bool limitToMaxAttachDistance, out PathResult result)
        {
            // Null and empty ids are rejected here, so the private search gets a null id only from
            // the unfiltered overload.
            if (string.IsNullOrEmpty(sceneProductId))
            {
                result = new PathResult();
                return false;
            }

            return TryFindClosest(clipOn, sceneProductId, limitToMaxAttachDistance, out result);
        }

        public static void RegisterStuckFollower(ProductControllerClipOnTarget target, ProductControllerOptionClipOn follower)
        {
            if (target == null || follower == null)
            {
                return;
            }

            if (!stuckFollowers.TryGetValue(target, out var followers))
            {
                followers = new List<ProductControllerOptionClipOn>();
                stuckFollowers.Add(target, followers);
            }

            if (!followers.Contains(follower))
            {
                followers.Add(follower);
            }
        }

        public static void UnregisterStuckFollower(ProductControllerClipOnTarget target, ProductControllerOptionClipOn follower)
        {
            if (ReferenceEquals(target, null) || !stuckFollowers.TryGetValue(target, out var followers))
            {
                return;
            }

            // Removing a follower that is not listed changes nothing.
            followers.Remove(follower);
            if (followers.Count == 0)
            {
                stuckFollowers.Remove(target);
            }
        }

        /// <summary>Lets every stuck clip-on in the scene find its saved target (called once a document's products are loaded).</summary>
        public static void ResolvePendingStuckLinks()
        {
            // FindObjectsOfType without includeInactive returns only active objects, so clip-ons
            // on inactive objects are not resolved by this call.
            ProductControllerOptionClipOn[] options = UnityEngine.Object.FindObjectsOfType<ProductControllerOptionClipOn>();
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i] != null)
                {
                    options[i].TryResolvePendingStuckLink();
                }
            }
        }

        /// <summary>The world matrices of the targets before their product is moved, for ApplyTargetTransformToStuckFollowers.</summary>
        public static Matrix4x4[] CaptureTargetMatrices(ProductControllerClipOnTarget[] ownTargets)
        {
            if (ownTargets == null)
            {
                return new Matrix4x4[0];
            }

            var matrices = new Matrix4x4[ownTargets.Length];
            for (int i = 0; i < ownTargets.Length; i++)
            {
                // A null slot gets the identity matrix so the result stays index-aligned with
                // ownTargets; null targets are skipped when the matrices are applied.
                matrices[i] = ownTargets[i] != null ? ownTargets[i].transform.localToWorldMatrix : Matrix4x4.identity;
            }

            return matrices;
        }

        /// <summary>
        /// Moves the props stuck to the given targets by the targets' motion since their matrices were captured.
        /// Products in excludedStuckFollowers are left in place (they are moved by the caller already).
        /// </summary>
        public static void ApplyTargetTransformToStuckFollowers(ProductControllerClipOnTarget[] ownTargets, Matrix4x4[] capturedMatrices, HashSet<ProductController> excludedStuckFollowers)
        {
            // The caller's set is copied so that products added during the recursion do not leak
            // back into it.
            var movedProducts = excludedStuckFollowers != null
                ? new HashSet<ProductController>(excludedStuckFollowers)
                : new HashSet<ProductController>();
            MoveStuckFollowers(ownTargets, capturedMatrices, movedProducts);
        }

        private static void MoveStuckFollowers(ProductControllerClipOnTarget[] ownTargets, Matrix4x4[] capturedMatrices, HashSet<ProductController> movedProducts)
        {
            if (ownTargets == null || capturedMatrices == null)
            {
                return;
            }

            // Only pairs present in both arrays are used; if the lengths differ, the extra targets
            // or matrices are ignored.
            int count = Mathf.Min(ownTargets.Length, capturedMatrices.Length);
            for (int i = 0; i < count; i++)
            {
                ProductControllerClipOnTarget target = ownTargets[i];
                if (target == null)
                {
                    continue;
                }

                // Every owner product is marked as moved before any follower is moved, so a
                // follower belonging to one of these products, which the caller has moved already,
                // is skipped.
                if (target.OwnerProductController != null)
                {
                    movedProducts.Add(target.OwnerProductController);
                }
            }

            for (int i = 0; i < count; i++)
            {
                ProductControllerClipOnTarget target = ownTargets[i];
                if (target == null || !stuckFollowers.TryGetValue(target, out var followers) || followers.Count == 0)
                {
                    continue;
                }

                // current times inverse(captured) is the world transform that carries the captured
                // pose to the current one; for example, a target shifted by (1,0,0) with no turn
                // gives a delta that sends the origin to (1,0,0).
                Matrix4x4 deltaMatrix = target.transform.localToWorldMatrix * capturedMatrices[i].inverse;
                Vector3 deltaForward = deltaMatrix.MultiplyVector(Vector3.forward);
                Vector3 deltaUp = deltaMatrix.MultiplyVector(Vector3.up);
                // The target counts as unmoved only when all three tests pass: origin, forward and
                // up each stay within the epsilon. In that case its followers are left alone.
                if (deltaMatrix.MultiplyPoint3x4(Vector3.zero).sqrMagnitude <= UnmovedEpsilon &&
                    (deltaForward - Vector3.forward).sqrMagnitude <= UnmovedEpsilon &&
                    (deltaUp - Vector3.up).sqrMagnitude <= UnmovedEpsilon)
                {
                    continue;
                }

                // The rotation part of the delta, built from where the delta sends forward and up.
                Quaternion deltaRotation = Quaternion.LookRotation(deltaForward, deltaUp);

                // The follower list can change while followers re-attach, so walk a copy.
                var followersCopy = followers.ToArray();
                for (int f = 0; f < followersCopy.Length; f++)
                {
                    ProductControllerOptionClipOn follower = followersCopy[f];
                    if (follower == null)
                    {
                        continue;
                    }

                    ProductController followerProduct = follower.ProductController;
                    // Skipping products that have already moved, whether moved by the caller or
                    // earlier in this walk, also stops a cycle of stuck props from recursing
                    // forever.
                    if (followerProduct != null && movedProducts.Contains(followerProduct))
                    {
                        continue;
                    }

                    // The follower's own targets carry their stuck props along as well.
                    ProductControllerClipOnTarget[] followerTargets = followerProduct != null
                        ? followerProduct.GetComponentsInChildren<ProductControllerClipOnTarget>(true)
                        : new ProductControllerClipOnTarget[0];
                    // Captured before the follower moves, so the recursive call measures its
                    // targets' motion from the pose they had before the move.
                    Matrix4x4[] followerCaptured = CaptureTargetMatrices(followerTargets);

                    follower.ApplyStuckTargetTransform(target, deltaMatrix, deltaRotation);

                    if (followerProduct != null)
                    {
                        // Marked before recursing so that the recursion does not move this product
                        // a second time.
                        movedProducts.Add(followerProduct);
                        MoveStuckFollowers(followerTargets, followerCaptured, movedProducts);
                    }
                }
            }
        }

        private static bool TryFindClosest(ProductControllerOptionClipOn clipOn, string requiredSceneProductId, bool limitToMaxAttachDistance, out PathResult result)
        {
            result = new PathResult();
            if (clipOn == null || clipOn.ClipPoint == null)
            {
                return false;
            }

            // Squared once so that each comparison avoids a square root; for example, a
            // MaxAttachDistance of 0.2 gives 0.04.
            float maxSqrDistance = clipOn.MaxAttachDistance * clipOn.MaxAttachDistance;
            Vector3 clipPosition = clipOn.ClipPoint.position;
            bool found = false;

            // Walked backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                ProductControllerClipOnTarget target = targets[i];
                if (target == null)
                {
                    // Destroyed targets that never unregistered are pruned here, using Unity's
                    // null check.
                    targets.RemoveAt(i);
                    continue;
                }

                // A clip-on never attaches to a target of its own product or to a target inside
                // its own hierarchy.
                if (!target.ClippedOnEnabled || IsOwnTarget(clipOn, target))
                {
                    continue;
                }

                // When an id is given, only targets whose owner product has exactly that id,
                // compared ordinally, are considered; targets with no owner are skipped.
                if (requiredSceneProductId != null &&
                    (target.OwnerProductController == null ||
                     !string.Equals(target.OwnerProductController.SceneProductId, requiredSceneProductId, StringComparison.Ordinal)))
                {
                    continue;
                }

                if (clipOn.TargetFilter != null && !clipOn.TargetFilter(target))
                {
                    continue;
                }

                PathResult candidate;
                // With ClampToTargetWidth set, the target projects the point using the clip-on's
                // footprint-extents callback; otherwise it projects the point alone. A failed
                // projection skips the target.
                bool projected = clipOn.ClampToTargetWidth
                    ? target.TryProjectClampedToFootprint(clipPosition, clipOn.TryGetVisualFootprintExtents, out candidate)
                    : target.TryProject(clipPosition, out candidate);
                if (!projected)
                {
                    continue;
                }

                // The distance limit applies only when asked for; without it, the closest target
                // wins at any distance.
                if (limitToMaxAttachDistance && candidate.sqrDistance > maxSqrDistance)
                {
                    continue;
                }

                // Strict less-than keeps the earlier-visited candidate on a tie, and since the
                // list is walked backwards, that is the target registered later.
                if (!found || candidate.sqrDistance < result.sqrDistance)
                {
                    result = candidate;
                    found = true;
                }
            }

            return found;
        }

        private static bool IsOwnTarget(ProductControllerOptionClipOn clipOn, ProductControllerClipOnTarget target)
        {
            // The target is checked first by its owner product, then by hierarchy.
            ProductController ownProduct = clipOn.ProductController;
            if (ownProduct != null && target.OwnerProductController == ownProduct)
            {
                return true;
            }

            // Without a product the clip-on's own transform is the root. IsChildOf is also true
            // when the target sits on the root itself.
            Transform ownRoot = ownProduct != null ? ownProduct.transform : clipOn.transform;
            return target.transform.IsChildOf(ownRoot);
        }
    }
}
