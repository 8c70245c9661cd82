/*
 * Provides the geometry and scene checks for placing clamps along the straight edges of products.
 * SmartClampMath holds pure helpers that turn any non-finite input into a zero or neutral result
 * instead of propagating NaN. SmartClampSceneIntegrity finds the lowest point of roof surfaces
 * under a ProductController and can lift the whole product so that point sits on the floor plane
 * at y = 0. SmartClampSurfaceMetadata keeps a static list of enabled surfaces and projects world
 * points onto the segment between its edgeStart and edgeEnd transforms, producing SmartClampPose
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers.SmartClamps
{
    public static class SmartClampMath
    {
        public const float DefaultFloorPlaneY = 0f;
        public const float DefaultFloorContactTolerance = 0.001f;

        /// <summary>
        /// The tolerance lets points slightly under the plane count as touching. With floor 0 and
        /// tolerance 0.001, y = -0.0005 is not below but y = -0.002 is.
        /// </summary>
        public static bool IsBelowFloor(float positionY, float floorPlaneY, float floorContactTolerance)
        {
            return positionY < floorPlaneY - floorContactTolerance;
        }

        /// <summary>
        /// Returns true when the caller must use constrainedOffset instead of its request.
        /// Non-finite input also returns true, with a zero offset, so nothing moves. Only y is ever
        /// changed. With rootY 0.2, offset y -0.5 and floor 0, the end point is -0.3, so y becomes
        /// -0.2 and the root lands exactly on the floor.
        /// </summary>
        public static bool TryConstrainMoveAboveFloor(
            float rootY,
            Vector3 requestedOffset,
            float floorPlaneY,
            out Vector3 constrainedOffset)
        {
            if (!IsFinite(rootY) || !IsFinite(floorPlaneY) || !IsFinite(requestedOffset))
            {
                constrainedOffset = Vector3.zero;
                return true;
            }

            constrainedOffset = requestedOffset;
            if (rootY + requestedOffset.y >= floorPlaneY)
            {
                return false;
            }

            constrainedOffset.y = floorPlaneY - rootY;
            return true;
        }

        /// <summary>
        /// Gives the range a pivot may occupy along an edge measured from its start. The inset is
        /// kept at both ends and, when keepRenderedBoundsInside is set, the footprint extents
        /// relative to the pivot shrink it further. Any non-finite input collapses the range to
        /// 0..0.
        /// </summary>
        public static void ComputeAxisBoundsAlongEdge(
            float edgeLength,
            float horizontalEdgeInset,
            bool keepRenderedBoundsInside,
            float footprintMin,
            float footprintMax,
            out float minAlong,
            out float maxAlong)
        {
            if (!IsFinite(edgeLength) || !IsFinite(horizontalEdgeInset) || keepRenderedBoundsInside && (!IsFinite(footprintMin) || !IsFinite(footprintMax)))
            {
                minAlong = 0f;
                maxAlong = 0f;
                return;
            }

            float resolvedInset = Mathf.Max(0f, horizontalEdgeInset);
            minAlong = resolvedInset;
            // maxAlong never drops below minAlong here, so an edge shorter than twice the inset
            // pins the range at the inset value.
            maxAlong = Mathf.Max(resolvedInset, edgeLength - resolvedInset);

            if (!keepRenderedBoundsInside)
            {
                return;
            }

            // Example: edge 1, inset 0.05, footprint -0.1..0.2 gives min = max(0.05, 0.15) = 0.15
            // and max = min(0.95, 0.75) = 0.75.
            minAlong = Mathf.Max(minAlong, -footprintMin + resolvedInset);
            maxAlong = Mathf.Min(maxAlong, edgeLength - footprintMax - resolvedInset);

            // If the footprint is wider than the usable edge the range inverts; both bounds are
            // then pinned to the edge midpoint.
            if (minAlong <= maxAlong)
            {
                return;
            }

            float midpoint = Mathf.Clamp(edgeLength * 0.5f, 0f, edgeLength);
            minAlong = midpoint;
            maxAlong = midpoint;
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        private static bool IsFinite(Vector3 value)
        {
            return IsFinite(value.x) && IsFinite(value.y) && IsFinite(value.z);
        }

        /// <summary>
        /// Distances from the dot products are in world units only when unitAxis has length one.
        /// Any part of projectedOffset across the axis is dropped. Non-finite input returns zero
        /// movement.
        /// </summary>
        public static Vector3 ClampOffsetAlongAxis(
            Vector3 currentWorldPosition,
            Vector3 edgeStartWorldPosition,
            Vector3 unitAxis,
            Vector3 projectedOffset,
            float minAlong,
            float maxAlong)
        {
            if (!IsFinite(currentWorldPosition) ||
                !IsFinite(edgeStartWorldPosition) ||
                !IsFinite(unitAxis) ||
                !IsFinite(projectedOffset) ||
                !IsFinite(minAlong) ||
                !IsFinite(maxAlong))
            {
                return Vector3.zero;
            }

            float currentAlong = Vector3.Dot(currentWorldPosition - edgeStartWorldPosition, unitAxis);
            float projectedAlong = Vector3.Dot(projectedOffset, unitAxis);
            // Example: currentAlong 0.7, projectedAlong 0.2 and range 0.15..0.75 clamp to 0.75, so
            // the result is unitAxis * 0.05.
            float clampedAlong = Mathf.Clamp(currentAlong + projectedAlong, minAlong, maxAlong);
            return unitAxis * (clampedAlong - currentAlong);
        }
    }

    public static class SmartClampSceneIntegrity
    {
        /// <summary>
        /// Walks the products in order and stops at the first roof product whose lowest point is
        /// below the floor. The reason then holds its name and that y to three decimals. Products
        /// with no roof surface are skipped. A null sequence returns false with an empty reason.
        /// </summary>
        public static bool TryFindFirstSmartClampRoofBelowFloor(
            IEnumerable<ProductController> products,
            out string failureReason)
        {
            failureReason = string.Empty;
            if (products == null)
            {
                return false;
            }

            foreach (ProductController product in products)
            {
                if (TryGetSmartClampRoofMinimumY(product, out float minY) &&
                    SmartClampMath.IsBelowFloor(minY, SmartClampMath.DefaultFloorPlaneY, SmartClampMath.DefaultFloorContactTolerance))
                {
                    failureReason = $"{product.name} SmartClamp roof is below the floor (minimum y {minY:0.000})";
                    return true;
                }
            }

            return false;
        }

        public static bool TryLiftSmartClampRoofAboveFloor(
            ProductController product,
            out float lift,
            out string failureReason)
        {
            lift = 0f;
            failureReason = string.Empty;
            if (!TryGetSmartClampRoofMinimumY(product, out float minY))
            {
                failureReason = product != null ? product.name + " is not a SmartClamp roof product." : "Product is null.";
                return false;
            }

            // Example: a lowest point at -0.03 gives a lift of 0.03. Products already on or above
            // the floor give zero or negative lift and fall into the early return.
            lift = SmartClampMath.DefaultFloorPlaneY - minY;
            if (lift <= SmartClampMath.DefaultFloorContactTolerance)
            {
                lift = 0f;
                return true;
            }

            // The whole product moves, not just its roof surfaces.
            product.transform.position += Vector3.up * lift;
            // Pushes the changed transform to the physics scene so the re-check sees colliders at
            // their new place. The re-check reads ColliderBounds.
            Physics.SyncTransforms();

            // Only this product is re-checked. If it is still below the floor, failureReason is
            // filled by that check and false is returned.
            if (TryFindFirstSmartClampRoofBelowFloor(new[] { product }, out failureReason))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the lowest y of every roof edge endpoint in the product's children, including
        /// inactive ones, then also the product's ColliderBounds. It returns false, leaving minY at
        /// positive infinity, only when there is no roof surface at all. A roof with unset edge
        /// transforms still counts as found.
        /// </summary>
        private static bool TryGetSmartClampRoofMinimumY(ProductController product, out float minY)
        {
            minY = float.PositiveInfinity;
            if (product == null)
            {
                return false;
            }

            bool found = false;
            SmartClampSurfaceMetadata[] surfaces = product.GetComponentsInChildren<SmartClampSurfaceMetadata>(true);
            for (int i = 0; i < surfaces.Length; i++)
            {
                SmartClampSurfaceMetadata surface = surfaces[i];
                if (surface == null || surface.role != SmartClampSurfaceRole.Roof)
                {
                    continue;
                }

                found = true;
                if (surface.edgeStart != null)
                {
                    minY = Mathf.Min(minY, surface.edgeStart.position.y);
                }

                if (surface.edgeEnd != null)
                {
                    minY = Mathf.Min(minY, surface.edgeEnd.position.y);
                }
            }

            if (!found)
            {
                return false;
            }

            minY = Mathf.Min(minY, product.ColliderBounds.min.y);
            return true;
        }
    }

    [DisallowMultipleComponent]
    public class SmartClampSurfaceMetadata : MonoBehaviour
    {
        /// <summary>
        /// It is compared with squared magnitudes, so vectors shorter than about 0.001 units are
        /// treated as zero.
        /// </summary>
        private const float DistanceEpsilon = 1e-6f;

        public SmartClampSurfaceRole role;
        public SmartClampSurfaceKind kind;
        public Transform edgeStart;
        public Transform edgeEnd;
        public Transform outwardNormalReference;
        public float thickness = 0.012f;
        /// <summary>
        /// Largest distance, in world units, between a queried point and its projection on the edge
        /// for TryProject to succeed.
        /// </summary>
        public float attachDistance = 0.45f;
        public bool clampable = true;
        public string DisplayName;

        /// <summary>
        /// One list shared by every instance. OnEnable and OnDisable keep it in step with enabled
        /// components, and Surfaces exposes it as a read-only view.
        /// </summary>
        private static readonly List<SmartClampSurfaceMetadata> RegisteredSurfaces = new List<SmartClampSurfaceMetadata>();

        private ProductController ownerProductController;

        public static IReadOnlyList<SmartClampSurfaceMetadata> Surfaces => RegisteredSurfaces;

        /// <summary>
        /// Cached on first use. Because the null test uses Unity's comparison, a destroyed owner
        /// causes a fresh search.
        /// </summary>
        public ProductController OwnerProductController
        {
            get
            {
                if (ownerProductController == null)
                {
                    ownerProductController = GetComponentInParent<ProductController>();
                }

                return ownerProductController;
            }
        }

        public string OwnerSceneProductId
        {
            get
            {
                ProductController owner = OwnerProductController;
                return owner != null ? owner.SceneProductId : string.Empty;
            }
        }

        /// <summary>
        /// Two surfaces with the same object name share an id.
        /// </summary>
        public string SurfaceId => gameObject != null ? gameObject.name : string.Empty;

        public string TargetDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(DisplayName))
                {
                    return DisplayName;
                }

                ProductController owner = OwnerProductController;
                // Falls back to the owner's object name, or this object's name, with Unity's
                // "(Clone)" suffix removed.
                return SanitizeTargetName(owner != null ? owner.gameObject.name : gameObject.name);
            }
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. Edge surfaces get
        /// 0.012 and every other kind gets 0.018.
        /// </summary>
        private void Reset()
        {
            thickness = kind == SmartClampSurfaceKind.Edge ? 0.012f : 0.018f;
        }

        private void OnEnable()
        {
            Register(this);
        }

        private void OnDisable()
        {
            Unregister(this);
        }

        /// <summary>
        /// Removing an item that is not in the list does nothing, so unregistering after OnDisable
        /// is harmless. Register uses Contains to avoid duplicates.
        /// </summary>
        private void OnDestroy()
        {
            Unregister(this);
        }

        public static void Register(SmartClampSurfaceMetadata surface)
        {
            if (surface != null && !RegisteredSurfaces.Contains(surface))
            {
                RegisteredSurfaces.Add(surface);
            }
        }

        public static void Unregister(SmartClampSurfaceMetadata surface)
        {
            RegisteredSurfaces.Remove(surface);
        }

        private static string SanitizeTargetName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "Unnamed target";
            }

            return value.Replace("(Clone)", string.Empty).Trim();
        }

        /// <summary>
        /// Finds the closest point on the segment and rejects points farther than attachDistance.
        /// Example: start (0,0,0), end (2,0,0), point (1,0.3,0) gives t = 0.5, edgePoint (1,0,0)
        /// and sqrDistance 0.09. That is within 0.45² = 0.2025, so it succeeds. With
        /// ignoreDistanceAlongSurfaceUp and up (0,1,0), the height is ignored and the distance is
        /// 0.
        /// </summary>
        public bool TryProject(
            Vector3 worldPoint,
            out SmartClampPose pose,
            bool ignoreDistanceAlongSurfaceUp = false)
        {
            pose = default;
            if (!clampable || edgeStart == null || edgeEnd == null)
            {
                return false;
            }

            if (!IsFinite(worldPoint))
            {
                return false;
            }

            Vector3 start = edgeStart.position;
            Vector3 end = edgeEnd.position;
            Vector3 edge = end - start;
            float edgeSqrMagnitude = edge.sqrMagnitude;
            if (edgeSqrMagnitude <= DistanceEpsilon)
            {
                return false;
            }

            // The fraction is clamped to 0..1, so points past either end snap to that endpoint and
            // not to the infinite line.
            float normalized = Mathf.Clamp01(Vector3.Dot(worldPoint - start, edge) / edgeSqrMagnitude);
            Vector3 edgePoint = Vector3.Lerp(start, end, normalized);
            // A zero-length transform.up falls back to world up.
            Vector3 surfaceUp = base.transform.up.sqrMagnitude > DistanceEpsilon ? base.transform.up.normalized : Vector3.up;
            Vector3 delta = worldPoint - edgePoint;
            float distanceSqr = ignoreDistanceAlongSurfaceUp
                ? Vector3.ProjectOnPlane(delta, surfaceUp).sqrMagnitude
                : delta.sqrMagnitude;
            if (distanceSqr > attachDistance * attachDistance)
            {
                return false;
            }

            pose = new SmartClampPose
            {
                surface = this,
                edgePoint = edgePoint,
                edgeDirection = edge.normalized,
                outwardNormal = ResolveOutwardNormal(edge.normalized),
                up = surfaceUp,
                normalizedPosition = normalized,
                sqrDistance = distanceSqr,
            };
            return true;
        }

        /// <summary>
        /// Builds a pose at a fraction along the edge with no distance check, so sqrDistance is
        /// always 0. Fractions outside 0..1 are clamped. It shares TryProject's clampable and
        /// edge-length preconditions.
        /// </summary>
        public bool TryEvaluate(float normalizedPosition, out SmartClampPose pose)
        {
            pose = default;
            if (!clampable || edgeStart == null || edgeEnd == null)
            {
                return false;
            }

            if (float.IsNaN(normalizedPosition) || float.IsInfinity(normalizedPosition))
            {
                return false;
            }

            Vector3 start = edgeStart.position;
            Vector3 end = edgeEnd.position;
            Vector3 edge = end - start;
            if (edge.sqrMagnitude <= DistanceEpsilon)
            {
                return false;
            }

            pose = new SmartClampPose
            {
                surface = this,
                edgePoint = Vector3.Lerp(start, end, Mathf.Clamp01(normalizedPosition)),
                edgeDirection = edge.normalized,
                outwardNormal = ResolveOutwardNormal(edge.normalized),
                up = base.transform.up.sqrMagnitude > DistanceEpsilon ? base.transform.up.normalized : Vector3.up,
                normalizedPosition = Mathf.Clamp01(normalizedPosition),
                sqrDistance = 0f,
            };
            return true;
        }

        private static bool IsFinite(Vector3 value)
        {
            return !float.IsNaN(value.x) && !float.IsInfinity(value.x) &&
                   !float.IsNaN(value.y) && !float.IsInfinity(value.y) &&
                   !float.IsNaN(value.z) && !float.IsInfinity(value.z);
        }

        /// <summary>
        /// Uses the direction from the edge midpoint to the reference when they are apart,
        /// otherwise the reference's forward. Without a reference it uses the horizontal
        /// perpendicular Cross(up, edge): an edge along +x gives (0,0,-1). A vertical edge makes
        /// that cross product vanish, and transform.forward is then returned as is.
        /// </summary>
        private Vector3 ResolveOutwardNormal(Vector3 edgeDirection)
        {
            if (outwardNormalReference != null)
            {
                Vector3 fromReference = outwardNormalReference.position - Vector3.Lerp(edgeStart.position, edgeEnd.position, 0.5f);
                if (fromReference.sqrMagnitude > DistanceEpsilon)
                {
                    return fromReference.normalized;
                }

                if (outwardNormalReference.forward.sqrMagnitude > DistanceEpsilon)
                {
                    return outwardNormalReference.forward.normalized;
                }
            }

            Vector3 cross = Vector3.Cross(Vector3.up, edgeDirection);
            return cross.sqrMagnitude > DistanceEpsilon ? cross.normalized : base.transform.forward;
        }

        /// <summary>
        /// Draws only in the editor while selected: the edge, a small sphere at its midpoint, and a
        /// 0.12-unit line along the outward normal. Roof surfaces are green and all others cyan.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (edgeStart == null || edgeEnd == null)
            {
                return;
            }

            Gizmos.color = role == SmartClampSurfaceRole.Roof ? Color.green : Color.cyan;
            Gizmos.DrawLine(edgeStart.position, edgeEnd.position);
            Vector3 midpoint = Vector3.Lerp(edgeStart.position, edgeEnd.position, 0.5f);
            Gizmos.DrawSphere(midpoint, 0.015f);
            Gizmos.DrawLine(midpoint, midpoint + ResolveOutwardNormal((edgeEnd.position - edgeStart.position).normalized) * 0.12f);
        }
    }
}
