/*
 * Defines a Unity component that holds a closed loop of path samples in local space, so other code
 * can clip objects onto a target's outline. While it is active and clipping is on, it registers
 * itself with ClipOnController. Callers can project a world point onto the loop, evaluate the loop
 * at a normalized position, or do either clamped so a footprint stays inside a stretch of usable
 * segments. All path math is done on the horizontal XZ plane, with height interpolated from the
 * samples, and an optional height-profile component can supply a different sample set for a given
 * height. A separate clearance path raycasts against name-filtered body colliders to push points
 * off the target's surface.
 */
using System;
using System.Collections.Generic;
using ProductCreator.Runtime.Shared;
using static ProductCreator.Runtime.Shared.Components.ClipOnTarget;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerClipOnTarget : MonoBehaviour
    {
        /// <summary>
        /// Serves as both a squared-length threshold (sqrMagnitude checks) and a plain-distance
        /// threshold (segment lengths, run distances), so its meaning depends on the comparison it
        /// appears in.
        /// </summary>
        private const float DistanceEpsilon = 0.000001f;
        /// <summary>
        /// Any requested normalized position at or above 1 minus this is snapped to exactly 1, the
        /// loop's end.
        /// </summary>
        private const float LoopEndEpsilon = 0.000001f;
        /// <summary>
        /// The closing segment from the last sample back to the first is kept only if it is at most
        /// this many times the length of the segment before it; with a previous segment of 0.2, the
        /// closing one may be up to 0.5.
        /// </summary>
        private const float MaxClosingSegmentMultiplier = 2.5f;
        /// <summary>
        /// RefreshBodyColliders rebuilds its cache at most once per this many seconds of unscaled
        /// time.
        /// </summary>
        private const float ColliderSelectionRefreshDelay = 0.1f;
        /// <summary>
        /// Surface raycasts start this far outside the query point along the outward hint, and the
        /// ray length of 1 lets them reach the same distance past it.
        /// </summary>
        private const float SurfaceRayDistance = 0.5f;
        /// <summary>
        /// If the nearest collider surface point is farther than this horizontally from the query
        /// point, the surface query uses the path point itself instead.
        /// </summary>
        private const float PathSurfaceFallbackDistance = 0.005f;
        /// <summary>
        /// The collider normal must have a dot product of at least this with the outward hint
        /// (within roughly 32 degrees), or the path point is used instead.
        /// </summary>
        private const float PathSurfaceFallbackNormalDot = 0.85f;
        /// <summary>
        /// Two neighbouring samples form a usable segment only if their flattened normals have a
        /// dot product of at least this, so sharp corners split the loop into separate runs.
        /// </summary>
        private const float UsableSegmentNormalDot = 0.85f;
        /// <summary>
        /// A collider is skipped when its lowercased name contains any of these substrings, so they
        /// must be written in lowercase to match.
        /// </summary>
        private static readonly string[] IgnoredColliderSubstrings =
            {
                "banner",
                "banner lights",
                "lighting",
                "powerspot",
                "snap",
                "dummy",
                "bracket",
                "leg",
                "canvas",
                "artboard",
                "artboards",
                "helper"
            };

        /// <summary>
        /// Treated as a closed loop in which the last sample connects back to the first; with fewer
        /// than two samples every path query fails.
        /// </summary>
        public PathSample[] pathSamples;
        /// <summary>
        /// Stored request only; the effective state in ClippedOnEnabled also requires the component
        /// to be active and enabled.
        /// </summary>
        [SerializeField]
        private bool clippedOnEnabled = true;

        /// <summary>
        /// Filled by RefreshBodyColliders and set to null on disable and destroy, so the surface
        /// query sees no colliders until the next refresh.
        /// </summary>
        private Collider[] cachedBodyColliders;
        /// <summary>
        /// Optional component on the same object; when present and holding a profile, it replaces
        /// pathSamples with samples for the queried height.
        /// </summary>
        private ProductControllerClipOnHeightProfile heightProfile;
        /// <summary>
        /// Starts at negative infinity so the first refresh is never throttled.
        /// </summary>
        private float lastColliderRefreshTime = float.NegativeInfinity;
        /// <summary>
        /// Reusable buffer handed by ref to the height profile, so interpolated sample sets need
        /// not be reallocated on each query.
        /// </summary>
        private PathSample[] interpolatedHeightProfileSamples;
        private ProductController ownerProductController;

        /// <summary>
        /// Every path and surface query checks this first, so clearing either the flag or the
        /// component's active state turns them all off.
        /// </summary>
        public bool ClippedOnEnabled
        {
            get { return clippedOnEnabled && isActiveAndEnabled; }
        }
        public ProductController OwnerProductController => ownerProductController;

        /// <summary>
        /// Looks up both components on each enable, because the hierarchy may have changed while
        /// the component was disabled.
        /// </summary>
        private void OnEnable()
        {
            heightProfile = GetComponent<ProductControllerClipOnHeightProfile>();
            ownerProductController = GetComponentInParent<ProductController>();
            if (clippedOnEnabled)
            {
                ClipOnController.Register(this);
            }

            RefreshBodyColliders();
        }

        private void OnDisable()
        {
            // Called whether or not the component was registered, because the flag may have been
            // cleared while it was active.
            ClipOnController.Unregister(this);
            cachedBodyColliders = null;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. While the component is inactive it only stores
        /// the flag, and OnEnable does the registration later.
        /// </summary>
        public void SetClippedOn(bool enabled)
        {
            if (clippedOnEnabled == enabled)
            {
                return;
            }

            clippedOnEnabled = enabled;
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (clippedOnEnabled)
            {
                ClipOnController.Register(this);
            }
            else
            {
                ClipOnController.Unregister(this);
            }
        }

        /// <summary>
        /// Repeats the OnDisable cleanup, so the component is also unregistered when it is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            ClipOnController.Unregister(this);
            cachedBodyColliders = null;
        }

        /// <summary>
        /// Pushes a point horizontally so it sits clearance units out from the target surface along
        /// the surface normal, moving it at most maxCorrection and keeping its height. For example,
        /// with the surface at x=1, normal +x, clearance 0.1 and the point at x=0.8, the goal is
        /// x=1.1 and the delta is 0.3; with maxCorrection 0.2 the point ends at x=1.0. On failure
        /// the outputs keep the input point and its flattened normal.
        /// </summary>
        public bool TryResolveClearance(Vector3 worldPoint, Vector3 worldNormal, float clearance, float maxCorrection, out Vector3 correctedWorldPoint, out Vector3 correctedWorldNormal)
        {
            correctedWorldPoint = worldPoint;
            correctedWorldNormal = FlattenDirection(worldNormal);
            // A negative clearance or a non-positive correction limit is rejected along with
            // missing path data, even though the surface query itself does not use the path
            // samples.
            if (!ClippedOnEnabled || pathSamples == null || pathSamples.Length < 2 || maxCorrection <= 0f || clearance < 0f)
            {
                return false;
            }

            SurfaceQuery surfaceQuery;
            if (!TryGetSurfaceQuery(worldPoint, worldNormal, out surfaceQuery))
            {
                return false;
            }

            Vector3 correctedPoint = surfaceQuery.worldPoint + surfaceQuery.worldNormal * clearance;
            // The goal point is forced to the caller's height, so a surface hit at a different
            // height never moves the point vertically.
            correctedPoint.y = worldPoint.y;

            Vector3 delta = correctedPoint - worldPoint;
            delta.y = 0f;

            // Compares squared lengths so no square root is needed when the delta is already small
            // enough.
            if (delta.sqrMagnitude > maxCorrection * maxCorrection)
            {
                delta = delta.normalized * maxCorrection;
            }

            correctedWorldPoint = worldPoint + delta;
            correctedWorldPoint.y = worldPoint.y;
            correctedWorldNormal = surfaceQuery.worldNormal;
            // Returns false when the move is at most 0.001 units (squared 0.000001), yet the
            // corrected normal has still been updated to the surface normal.
            return delta.sqrMagnitude > DistanceEpsilon;
        }

        /// <summary>
        /// Falls back to Vector3.forward when clipping is off or no surface is found, so callers
        /// should check the return value before using the direction.
        /// </summary>
        public bool TryGetSurfaceOutwardDirection(Vector3 worldPoint, Vector3 worldNormalHint, out Vector3 worldOutwardDirection)
        {
            SurfaceQuery surfaceQuery;
            if (!ClippedOnEnabled || !TryGetSurfaceQuery(worldPoint, worldNormalHint, out surfaceQuery))
            {
                worldOutwardDirection = Vector3.forward;
                return false;
            }

            worldOutwardDirection = surfaceQuery.worldNormal;
            return true;
        }

        /// <summary>
        /// True only for targets whose name starts with "egf_curvedwall_". For those the surface
        /// query echoes the input point and hint back without consulting any collider.
        /// </summary>
        public bool UsesPathSurfaceForClearance
        {
            get { return IsCurvedGrandFabricTarget(); }
        }

        /// <summary>
        /// Returns the outward surface point and normal near worldPoint. Curved fabric targets skip
        /// colliders. Otherwise each enabled, non-trigger preferred collider is queried and the one
        /// with the horizontally closest surface point wins. A winner that is too far away or faces
        /// away from the hint is replaced by the path point itself.
        /// </summary>
        private bool TryGetSurfaceQuery(Vector3 worldPoint, Vector3 worldNormalHint, out SurfaceQuery surfaceQuery)
        {
            surfaceQuery = default(SurfaceQuery);

            Vector3 outwardHint = FlattenDirection(worldNormalHint);
            // A vertical or zero hint flattens to forward inside FlattenDirection, and this check
            // keeps any near-zero result from reaching the raycast.
            if (outwardHint.sqrMagnitude <= DistanceEpsilon)
            {
                outwardHint = Vector3.forward;
            }

            if (IsCurvedGrandFabricTarget())
            {
                surfaceQuery = CreatePathSurfaceQuery(worldPoint, outwardHint);
                return true;
            }

            Collider[] colliders = GetPreferredSurfaceColliders();
            if (colliders == null || colliders.Length == 0)
            {
                return false;
            }

            bool found = false;
            float bestDistance = float.PositiveInfinity;
            SurfaceQuery bestQuery = default(SurfaceQuery);

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null || !collider.enabled || collider.isTrigger)
                {
                    continue;
                }

                SurfaceQuery candidate;
                if (!TryQueryColliderSurface(collider, worldPoint, outwardHint, out candidate))
                {
                    continue;
                }

                // Strict less-than keeps the earlier collider on ties, so the order of the
                // collider array decides between equally close surfaces.
                float distance = FlatDistance(worldPoint, candidate.worldPoint);
                if (!found || distance < bestDistance)
                {
                    bestDistance = distance;
                    bestQuery = candidate;
                    found = true;
                }
            }

            if (!found)
            {
                return false;
            }

            // Falls back to the path point when the best surface is farther than 0.005 or its
            // normal deviates by more than the 0.85 dot limit.
            if (FlatDistance(worldPoint, bestQuery.worldPoint) > PathSurfaceFallbackDistance || Vector3.Dot(bestQuery.worldNormal, outwardHint) < PathSurfaceFallbackNormalDot)
            {
                surfaceQuery = CreatePathSurfaceQuery(worldPoint, outwardHint);
                return true;
            }

            surfaceQuery = bestQuery;
            return true;
        }

        /// <summary>
        /// Builds a surface result at the query point itself, with the flattened hint as its
        /// normal.
        /// </summary>
        private static SurfaceQuery CreatePathSurfaceQuery(Vector3 worldPoint, Vector3 worldNormal)
        {
            return new SurfaceQuery
            {
                worldPoint = worldPoint,
                worldNormal = FlattenDirection(worldNormal),
                usedBroadRootCollider = false
            };
        }

        /// <summary>
        /// First casts a horizontal ray back toward the point from 0.5 outside it. If the ray
        /// misses, it uses ClosestPoint and takes the direction from the surface to the point as
        /// the normal. In both cases the normal is flattened and flipped to agree with the hint,
        /// and the hit point keeps the query height, so this method always returns true.
        /// </summary>
        private bool TryQueryColliderSurface(Collider collider, Vector3 worldPoint, Vector3 outwardHint, out SurfaceQuery surfaceQuery)
        {
            surfaceQuery = default(SurfaceQuery);

            Vector3 rayOrigin = worldPoint + outwardHint * SurfaceRayDistance;
            // Keeps the ray origin at the query height so the ray stays horizontal.
            rayOrigin.y = worldPoint.y;
            RaycastHit hit;
            // A length of 1 covers 0.5 outside plus 0.5 inside the query point.
            if (collider.Raycast(new Ray(rayOrigin, -outwardHint), out hit, 1f))
            {
                Vector3 normal = FlattenDirection(hit.normal);
                // Colliders can report a normal facing inward relative to the hint, for example
                // when the ray starts inside the collider, so the normal is flipped to point
                // outward.
                if (Vector3.Dot(normal, outwardHint) < 0f)
                {
                    normal = -normal;
                }

                surfaceQuery = new SurfaceQuery
                {
                    worldPoint = new Vector3(hit.point.x, worldPoint.y, hit.point.z),
                    worldNormal = normal,
                    usedBroadRootCollider = collider == GetComponent<Collider>()
                };
                return true;
            }

            // When the point is inside the collider, ClosestPoint returns the point itself, which
            // makes the direction below zero and selects the hint instead.
            Vector3 closestPoint = collider.ClosestPoint(worldPoint);
            Vector3 closestNormal = FlattenDirection(worldPoint - closestPoint);
            if (closestNormal.sqrMagnitude <= DistanceEpsilon)
            {
                closestNormal = outwardHint;
            }
            else if (Vector3.Dot(closestNormal, outwardHint) < 0f)
            {
                closestNormal = -closestNormal;
            }

            surfaceQuery = new SurfaceQuery
            {
                worldPoint = new Vector3(closestPoint.x, worldPoint.y, closestPoint.z),
                worldNormal = closestNormal,
                usedBroadRootCollider = collider == GetComponent<Collider>()
            };
            return true;
        }

        /// <summary>
        /// Chooses which colliders the surface query tests, based on the owner's name. Names
        /// starting with "egf_" use the root collider alone when it is usable. Names starting with
        /// "lightbox" use a child collider named "&lt;name&gt;_Box", searched among inactive
        /// children too. Everything else, and any case whose preferred collider is not found, uses
        /// the cached body colliders.
        /// </summary>
        private Collider[] GetPreferredSurfaceColliders()
        {
            // Refreshes first so the fallback array is populated; the refresh is throttled and may
            // keep the previous cache.
            RefreshBodyColliders();
            string ownerName = name;
            bool preferFabricRoot = ownerName.StartsWith("egf_", StringComparison.OrdinalIgnoreCase);
            bool preferLightboxBox = ownerName.StartsWith("lightbox", StringComparison.OrdinalIgnoreCase);
            Collider rootCollider = GetComponent<Collider>();
            if (preferFabricRoot && IsUsableCollider(rootCollider))
            {
                return new Collider[] { rootCollider };
            }

            if (preferLightboxBox)
            {
                string boxName = ownerName + "_Box";
                // GetComponentsInChildren also returns colliders on this object itself, so a root
                // collider with the box name would match too.
                foreach (Collider candidate in transform.GetComponentsInChildren<Collider>(true))
                {
                    if (candidate != null && IsUsableCollider(candidate) && string.Equals(candidate.name, boxName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new Collider[] { candidate };
                    }
                }
            }

            return cachedBodyColliders;
        }

        private bool IsCurvedGrandFabricTarget()
        {
            return name.StartsWith("egf_curvedwall_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unity calls this when children are added or removed, so new child colliders enter the
        /// cache. The refresh is still subject to the 0.1 s throttle.
        /// </summary>
        private void OnTransformChildrenChanged()
        {
            RefreshBodyColliders();
        }

        /// <summary>
        /// Rebuilds cachedBodyColliders from usable colliders on this object and its children,
        /// including inactive ones. Name-preferred colliders are placed first. The final loop then
        /// appends the remaining usable non-root colliders, except the BoxColliders that the naming
        /// rules exclude.
        /// </summary>
        private void RefreshBodyColliders()
        {
            // Returns early inside the throttle window, so a quick disable and enable can leave
            // the cache null until the window passes.
            if (Time.unscaledTime - lastColliderRefreshTime < ColliderSelectionRefreshDelay)
            {
                return;
            }

            Collider[] colliders = transform.GetComponentsInChildren<Collider>(true);
            List<Collider> bodyColliders = new List<Collider>(colliders.Length);

            string ownerName = name;
            bool preferFabricRoot = ownerName.StartsWith("egf_", StringComparison.OrdinalIgnoreCase);
            bool preferLightboxBox = ownerName.StartsWith("lightbox", StringComparison.OrdinalIgnoreCase);
            Collider rootCollider = GetComponent<Collider>();

            // "egf_" takes precedence over "lightbox", because both prefixes are tested against
            // the same name and this branch is tried first.
            if (preferFabricRoot && IsUsableCollider(rootCollider))
            {
                bodyColliders.Add(rootCollider);
            }
            else if (preferLightboxBox && rootCollider != null && rootCollider is BoxCollider && IsUsableCollider(rootCollider))
            {
                bodyColliders.Add(rootCollider);
            }

            // In the generic case this loop and the final loop accept the same colliders, so each
            // can appear twice. The strict comparison in TryGetSurfaceQuery keeps the first copy,
            // so the chosen surface does not change.
            if (!preferFabricRoot && !preferLightboxBox)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider collider = colliders[i];
                    if (collider == null || collider == rootCollider)
                    {
                        continue;
                    }

                    if (!IsUsableCollider(collider))
                    {
                        continue;
                    }

                    bodyColliders.Add(collider);
                }
            }
            else if (preferLightboxBox)
            {
                // Only the first usable collider with the exact "<name>_Box" name, compared
                // case-insensitively, is taken.
                string boxName = ownerName + "_Box";
                Collider lightBox = null;
                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider collider = colliders[i];
                    if (collider == null || collider == rootCollider || !IsUsableCollider(collider))
                    {
                        continue;
                    }

                    if (string.Equals(collider.name, boxName, StringComparison.OrdinalIgnoreCase))
                    {
                        lightBox = collider;
                        break;
                    }
                }

                if (lightBox != null)
                {
                    bodyColliders.Add(lightBox);
                }
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null || collider == rootCollider)
                {
                    continue;
                }

                if (!IsUsableCollider(collider))
                {
                    continue;
                }

                // Fabric targets rely on their root collider, so child BoxColliders are left out
                // of the body list.
                if (preferFabricRoot && collider is BoxCollider)
                {
                    continue;
                }

                // The named light box was already added above, so it is skipped here when it is a
                // BoxCollider.
                if (preferLightboxBox && (collider is BoxCollider) && string.Equals(collider.name, ownerName + "_Box", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                bodyColliders.Add(collider);
            }

            cachedBodyColliders = bodyColliders.ToArray();
            // The timestamp is recorded only after a full rebuild, so throttled calls never move
            // the window.
            lastColliderRefreshTime = Time.unscaledTime;
        }

        /// <summary>
        /// Checks only the collider component's enabled flag, so colliders on inactive children can
        /// still pass. The name filter is case-insensitive because the name is lowercased before
        /// matching.
        /// </summary>
        private static bool IsUsableCollider(Collider collider)
        {
            if (collider == null || !collider.enabled || collider.isTrigger)
            {
                return false;
            }

            string lowerName = collider.name.ToLowerInvariant();
            for (int i = 0; i < IgnoredColliderSubstrings.Length; i++)
            {
                if (lowerName.Contains(IgnoredColliderSubstrings[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the horizontally nearest point on any usable segment. Height, normal and
        /// normalized position are interpolated from that segment's samples rather than taken from
        /// worldPoint. On ties the earlier segment wins. Returns false when clipping is off,
        /// samples are missing, or no segment is usable.
        /// </summary>
        public bool TryProject(Vector3 worldPoint, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            PathSample[] activePathSamples;
            if (!TryGetPathSamplesForWorldHeight(worldPoint, out activePathSamples))
            {
                return false;
            }

            List<SegmentRun> runs = BuildUsableRuns(activePathSamples);
            Vector3 flatPoint = Flatten(worldPoint);
            bool found = false;

            for (int r = 0; r < runs.Count; r++)
            {
                SegmentRun run = runs[r];
                for (int i = 0; i < run.segments.Count; i++)
                {
                    SegmentInfo segment = run.segments[i];
                    // Projection happens on the XZ plane, so the query's height affects only which
                    // height-profile samples are active.
                    float t = ProjectPointToSegment(flatPoint, segment);
                    Vector3 flatCandidate = Vector3.Lerp(segment.flatA, segment.flatB, t);
                    float sqrDistance = (flatPoint - flatCandidate).sqrMagnitude;
                    if (found && sqrDistance >= result.sqrDistance)
                    {
                        continue;
                    }

                    result = CreateRunResult(run, segment, t, flatCandidate, sqrDistance, null);
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Works like TryProject, but first converts each segment's nearest point into a distance
        /// along its run and clamps it so the footprint stays within the run. Distance is then
        /// measured to the clamped point. When a provider is given, candidates without footprint
        /// extents are dropped, and a run too short for the footprint yields no candidate at all.
        /// </summary>
        public bool TryProjectClampedToFootprint(Vector3 worldPoint, FootprintExtentsProvider getFootprintExtents, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            PathSample[] activePathSamples;
            if (!TryGetPathSamplesForWorldHeight(worldPoint, out activePathSamples))
            {
                return false;
            }

            List<SegmentRun> runs = BuildUsableRuns(activePathSamples);
            Vector3 flatPoint = Flatten(worldPoint);
            bool found = false;

            for (int r = 0; r < runs.Count; r++)
            {
                SegmentRun run = runs[r];
                for (int i = 0; i < run.segments.Count; i++)
                {
                    SegmentInfo segment = run.segments[i];
                    float t = ProjectPointToSegment(flatPoint, segment);
                    // Converts the segment parameter into a distance along the run; a segment that
                    // starts 2.0 into the run with length 0.5 and t 0.4 gives 2.2.
                    float runDistance = segment.runStartDistance + t * segment.length;
                    float clampedRunDistance;
                    SegmentInfo clampedSegment;
                    float clampedT;
                    if (!TryClampRunDistanceToFootprint(run, runDistance, getFootprintExtents, out clampedRunDistance) ||
                        !TryGetSegmentAtRunDistance(run, clampedRunDistance, out clampedSegment, out clampedT))
                    {
                        continue;
                    }

                    Vector3 flatCandidate = Vector3.Lerp(clampedSegment.flatA, clampedSegment.flatB, clampedT);
                    float sqrDistance = (flatPoint - flatCandidate).sqrMagnitude;
                    if (found && sqrDistance >= result.sqrDistance)
                    {
                        continue;
                    }

                    ClipOnController.PathResult candidate = CreateRunResult(run, clampedSegment, clampedT, flatCandidate, sqrDistance, getFootprintExtents);
                    if (getFootprintExtents != null && !candidate.hasFootprintClamp)
                    {
                        continue;
                    }

                    result = candidate;
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Uses the first sample's world height to pick height-profile samples, or the transform's
        /// height when there are no samples.
        /// </summary>
        public bool TryEvaluate(float normalizedPosition, out ClipOnController.PathResult result)
        {
            float worldHeight = transform.position.y;
            if (pathSamples != null && pathSamples.Length > 0)
            {
                worldHeight = transform.TransformPoint(pathSamples[0].localPosition).y;
            }

            return TryEvaluate(normalizedPosition, worldHeight, out result);
        }

        /// <summary>
        /// Scans the loop for a usable segment whose normalized range contains the requested
        /// position and interpolates within it. A segment that wraps past 1 is handled by shifting
        /// positions up by 1. When no usable segment covers the position, the nearest usable
        /// segment endpoint is returned instead.
        /// </summary>
        public bool TryEvaluate(float normalizedPosition, float worldHeight, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            PathSample[] activePathSamples;
            if (!TryGetPathSamplesForWorldHeight(worldHeight, out activePathSamples))
            {
                return false;
            }

            // A position at the loop end returns the first sample directly at 1, without checking
            // whether any segment there is usable.
            bool terminalEndpoint = normalizedPosition >= 1f - LoopEndEpsilon;
            float requestedPosition = terminalEndpoint ? 1f : Mathf.Clamp01(normalizedPosition);

            if (terminalEndpoint)
            {
                CreateEndpointResult(activePathSamples[0], 1f, out result);
                return true;
            }

            for (int i = 0; i < activePathSamples.Length; i++)
            {
                int nextIndex = (i + 1) % activePathSamples.Length;
                PathSample current = activePathSamples[i];
                PathSample next = activePathSamples[nextIndex];
                Vector3 worldA = transform.TransformPoint(current.localPosition);
                Vector3 worldB = transform.TransformPoint(next.localPosition);
                Vector3 flatA = Flatten(worldA);
                Vector3 flatB = Flatten(worldB);

                if (!IsSegmentUsable(activePathSamples, i, nextIndex, current, next, flatA, flatB))
                {
                    continue;
                }

                float startPosition = Mathf.Repeat(current.normalizedPosition, 1f);
                float endPosition = Mathf.Repeat(next.normalizedPosition, 1f);
                // A segment wraps when it is the closing segment or its end position is lower than
                // its start. With start 0.9 and end 0.1, segmentEnd is 1.1, and a request of 0.05
                // becomes 1.05, giving t = 0.15 / 0.2 = 0.75.
                bool crossesLoopBoundary = nextIndex == 0 || endPosition < startPosition;
                float segmentEnd = crossesLoopBoundary ? endPosition + 1f : endPosition;
                float comparablePosition = requestedPosition < startPosition && crossesLoopBoundary
                    ? requestedPosition + 1f
                    : requestedPosition;

                if (comparablePosition < startPosition || comparablePosition > segmentEnd)
                {
                    continue;
                }

                float span = segmentEnd - startPosition;
                // A zero-width range (two samples with the same normalized position) resolves to
                // the segment start.
                float t = span > DistanceEpsilon
                    ? Mathf.Clamp01((comparablePosition - startPosition) / span)
                    : 0f;
                Vector3 flat = Vector3.Lerp(flatA, flatB, t);
                // The squared distance is 0 because this is an evaluation rather than a
                // projection.
                result = CreateResult(current, next, t, flat, worldA.y, worldB.y, 0f);
                return true;
            }

            return TryEvaluateClosestUsableEndpoint(activePathSamples, requestedPosition, out result);
        }

        /// <summary>
        /// Finds the first segment, in run order, whose normalized range contains the position,
        /// then clamps its run distance to the footprint. If none qualifies, it falls back to
        /// whichever run start or end is circularly nearest in normalized position after clamping.
        /// </summary>
        public bool TryEvaluateClampedToFootprint(float normalizedPosition, float worldHeight, FootprintExtentsProvider getFootprintExtents, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            PathSample[] activePathSamples;
            if (!TryGetPathSamplesForWorldHeight(worldHeight, out activePathSamples))
            {
                return false;
            }

            List<SegmentRun> runs = BuildUsableRuns(activePathSamples);
            float requestedPosition = normalizedPosition >= 1f - LoopEndEpsilon ? 1f : Mathf.Clamp01(normalizedPosition);
            for (int r = 0; r < runs.Count; r++)
            {
                SegmentRun run = runs[r];

                for (int i = 0; i < run.segments.Count; i++)
                {
                    SegmentInfo segment = run.segments[i];
                    float t;
                    // Segments from BuildUsableRuns already carry end positions above 1 when they
                    // wrap, so the check here only shifts the request.
                    if (!TryGetTForNormalizedPosition(segment, requestedPosition, out t))
                    {
                        continue;
                    }

                    float runDistance = segment.runStartDistance + t * segment.length;
                    float clampedRunDistance;
                    SegmentInfo clampedSegment;
                    float clampedT;
                    if (!TryClampRunDistanceToFootprint(run, runDistance, getFootprintExtents, out clampedRunDistance) ||
                        !TryGetSegmentAtRunDistance(run, clampedRunDistance, out clampedSegment, out clampedT))
                    {
                        continue;
                    }

                    Vector3 flat = Vector3.Lerp(clampedSegment.flatA, clampedSegment.flatB, clampedT);
                    ClipOnController.PathResult candidate = CreateRunResult(run, clampedSegment, clampedT, flat, 0f, getFootprintExtents);
                    // With a provider, a result without footprint extents is not accepted, so the
                    // scan continues to later segments.
                    if (getFootprintExtents != null && !candidate.hasFootprintClamp)
                    {
                        continue;
                    }

                    result = candidate;
                    return true;
                }
            }

            return TryEvaluateClosestClampedEndpoint(runs, requestedPosition, getFootprintExtents, out result);
        }

        /// <summary>
        /// Gives the point's local x position relative to the samples' local x range, via
        /// GrandFabricLegClampMath. It reads the raw pathSamples and checks neither
        /// ClippedOnEnabled nor the height profile. It outputs 0.5 and returns false when there are
        /// fewer than two samples.
        /// </summary>
        public bool TryGetNormalizedAlongWidth(Vector3 worldPoint, out float normalizedX)
        {
            normalizedX = 0.5f;
            if (pathSamples == null || pathSamples.Length < 2)
            {
                return false;
            }

            // These start values are replaced on the first sample, and the length check above
            // guarantees at least two samples.
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            for (int i = 0; i < pathSamples.Length; i++)
            {
                float x = pathSamples[i].localPosition.x;
                minX = Mathf.Min(minX, x);
                maxX = Mathf.Max(maxX, x);
            }

            Vector3 localPoint = transform.InverseTransformPoint(worldPoint);
            normalizedX = GrandFabricLegClampMath.NormalizeAlongWidth(localPoint.x, minX, maxX);
            return true;
        }

        private bool TryGetPathSamplesForWorldHeight(Vector3 worldPoint, out PathSample[] activePathSamples)
        {
            return TryGetPathSamplesForWorldHeight(worldPoint.y, out activePathSamples);
        }

        /// <summary>
        /// Starts from the raw samples and returns them unchanged when there is no height profile
        /// or it is empty. Otherwise the world height is converted to the transform's local height,
        /// and the profile's answer decides both the samples and the success of the call.
        /// </summary>
        private bool TryGetPathSamplesForWorldHeight(float worldHeight, out PathSample[] activePathSamples)
        {
            activePathSamples = pathSamples;
            if (!ClippedOnEnabled || pathSamples == null || pathSamples.Length < 2)
            {
                return false;
            }

            if (heightProfile == null)
            {
                heightProfile = GetComponent<ProductControllerClipOnHeightProfile>();
            }

            if (heightProfile == null || !heightProfile.HasProfile)
            {
                return true;
            }

            // The probe uses the transform's own x and z, so only the requested height affects the
            // local height passed to the profile.
            Vector3 probePoint = new Vector3(transform.position.x, worldHeight, transform.position.z);
            float localPointHeight = transform.InverseTransformPoint(probePoint).y;
            return heightProfile.TryGetSamplesAtLocalHeight(localPointHeight, ref interpolatedHeightProfileSamples, out activePathSamples);
        }

        /// <summary>
        /// Builds a result sitting exactly on one sample, with its flattened world normal and a
        /// squared distance of 0.
        /// </summary>
        private void CreateEndpointResult(PathSample sample, float normalizedPosition, out ClipOnController.PathResult result)
        {
            Vector3 worldPosition = transform.TransformPoint(sample.localPosition);
            Vector3 worldNormal = FlattenDirection(transform.TransformDirection(sample.localNormal));
            result = new ClipOnController.PathResult
            {
                target = this,
                worldPosition = worldPosition,
                worldNormal = worldNormal,
                normalizedPosition = Mathf.Clamp01(normalizedPosition),
                sqrDistance = 0f
            };
        }

        /// <summary>
        /// Interpolates position height, normal and normalized position between two samples at t.
        /// If the two flattened normals cancel out, the first normal, or forward, is used instead.
        /// </summary>
        private ClipOnController.PathResult CreateResult(PathSample current, PathSample next, float t, Vector3 flatPosition, float worldAY, float worldBY, float sqrDistance)
        {
            Vector3 normalA = FlattenDirection(transform.TransformDirection(current.localNormal));
            Vector3 normalB = FlattenDirection(transform.TransformDirection(next.localNormal));
            Vector3 flatNormal = Vector3.Lerp(normalA, normalB, t);
            if (flatNormal.sqrMagnitude < DistanceEpsilon)
            {
                flatNormal = normalA.sqrMagnitude > DistanceEpsilon ? normalA : Vector3.forward;
            }

            float startPosition = Mathf.Repeat(current.normalizedPosition, 1f);
            float endPosition = Mathf.Repeat(next.normalizedPosition, 1f);
            // Unwraps a segment that crosses the seam: 0.95 to 0.05 becomes 0.95 to 1.05. Clamp01
            // below then maps any value past the seam to 1 rather than wrapping it, so t 0.8 gives
            // 1 instead of 0.03.
            if (endPosition < startPosition)
            {
                endPosition += 1f;
            }

            float normalizedPosition = Mathf.Lerp(startPosition, endPosition, t);

            return new ClipOnController.PathResult
            {
                target = this,
                worldPosition = new Vector3(flatPosition.x, Mathf.Lerp(worldAY, worldBY, t), flatPosition.z),
                worldNormal = flatNormal.normalized,
                normalizedPosition = Mathf.Clamp01(normalizedPosition),
                sqrDistance = sqrDistance
            };
        }

        /// <summary>
        /// Adds run position and run length to the basic result. When the provider supplies
        /// extents, it also records them in ascending order and sets hasFootprintClamp.
        /// </summary>
        private ClipOnController.PathResult CreateRunResult(SegmentRun run, SegmentInfo segment, float t, Vector3 flatPosition, float sqrDistance, FootprintExtentsProvider getFootprintExtents)
        {
            ClipOnController.PathResult result = CreateResult(segment.current, segment.next, t, flatPosition, segment.worldA.y, segment.worldB.y, sqrDistance);
            result.runPosition = segment.runStartDistance + t * segment.length;
            result.runLength = run.totalLength;

            float minFootprint;
            float maxFootprint;
            if (getFootprintExtents != null && getFootprintExtents(segment.tangent, result.worldNormal, out minFootprint, out maxFootprint))
            {
                if (minFootprint > maxFootprint)
                {
                    float swap = minFootprint;
                    minFootprint = maxFootprint;
                    maxFootprint = swap;
                }

                result.hasFootprintClamp = true;
                result.footprintMinExtent = minFootprint;
                result.footprintMaxExtent = maxFootprint;
            }

            return result;
        }

        /// <summary>
        /// Splits the closed loop into runs of consecutive usable segments. When every segment is
        /// usable, one run holds all of them in index order, including the closing segment.
        /// Otherwise scanning starts just after an unusable segment, so no run is cut at index 0.
        /// For example, with 5 segments and segments 1 and 3 unusable, the scan order 4,0,1,2,3
        /// yields the runs [4,0] and [2].
        /// </summary>
        private List<SegmentRun> BuildUsableRuns(PathSample[] samples)
        {
            List<SegmentRun> runs = new List<SegmentRun>();
            if (samples == null || samples.Length < 2)
            {
                return runs;
            }

            int count = samples.Length;
            bool[] usable = new bool[count];
            SegmentInfo[] infos = new SegmentInfo[count];
            // The loop overwrites this on each unusable segment, so it ends holding the highest
            // unusable index; any unusable index works as a split point.
            int firstUnusableIndex = -1;
            for (int i = 0; i < count; i++)
            {
                usable[i] = TryCreateSegmentInfo(samples, i, out infos[i]);
                if (!usable[i])
                {
                    firstUnusableIndex = i;
                }
            }

            if (firstUnusableIndex < 0)
            {
                SegmentRun wholeLoop = new SegmentRun();
                for (int i = 0; i < count; i++)
                {
                    AppendSegmentToRun(wholeLoop, infos[i]);
                }

                if (wholeLoop.segments.Count > 0)
                {
                    runs.Add(wholeLoop);
                }

                return runs;
            }

            int firstUsableIndex = (firstUnusableIndex + 1) % count;
            int start = 0;
            while (start < count)
            {
                int index = (firstUsableIndex + start) % count;
                if (!usable[index])
                {
                    start++;
                    continue;
                }

                SegmentRun run = new SegmentRun();
                while (start < count)
                {
                    index = (firstUsableIndex + start) % count;
                    if (!usable[index])
                    {
                        break;
                    }

                    AppendSegmentToRun(run, infos[index]);
                    start++;
                }

                if (run.segments.Count > 0)
                {
                    runs.Add(run);
                }
            }

            return runs;
        }

        /// <summary>
        /// Builds the flattened geometry and normalized range for the segment starting at index. It
        /// returns false for segments IsSegmentUsable rejects or that have near-zero length.
        /// </summary>
        private bool TryCreateSegmentInfo(PathSample[] samples, int index, out SegmentInfo info)
        {
            info = new SegmentInfo();
            int nextIndex = (index + 1) % samples.Length;
            PathSample current = samples[index];
            PathSample next = samples[nextIndex];
            Vector3 worldA = transform.TransformPoint(current.localPosition);
            Vector3 worldB = transform.TransformPoint(next.localPosition);
            Vector3 flatA = Flatten(worldA);
            Vector3 flatB = Flatten(worldB);

            if (!IsSegmentUsable(samples, index, nextIndex, current, next, flatA, flatB))
            {
                return false;
            }

            Vector3 deltaFlat = flatB - flatA;
            float length = deltaFlat.magnitude;
            if (length <= DistanceEpsilon)
            {
                return false;
            }

            float startPosition = Mathf.Repeat(current.normalizedPosition, 1f);
            // The closing segment always ends at 1, so its range runs up to the loop end whatever
            // the first sample's stored position is.
            float endPosition = nextIndex == 0 ? 1f : Mathf.Repeat(next.normalizedPosition, 1f);
            if (endPosition < startPosition)
            {
                endPosition += 1f;
            }

            info = new SegmentInfo
            {
                index = index,
                nextIndex = nextIndex,
                current = current,
                next = next,
                worldA = worldA,
                worldB = worldB,
                flatA = flatA,
                flatB = flatB,
                tangent = deltaFlat / length,
                length = length,
                startNormalized = startPosition,
                endNormalized = endPosition
            };

            return true;
        }

        /// <summary>
        /// SegmentInfo is a struct, so setting runStartDistance changes only this copy, and it is
        /// the copy that gets stored in the run. Segments must be appended in run order for the
        /// distances to accumulate correctly.
        /// </summary>
        private static void AppendSegmentToRun(SegmentRun run, SegmentInfo segment)
        {
            segment.runStartDistance = run.totalLength;
            run.totalLength += segment.length;
            run.segments.Add(segment);
        }

        /// <summary>
        /// Returns the clamped parameter of the closest point on the flat segment; with A=(0,0,0),
        /// B=(2,0,0) and point (1.5,0,1), the dot product is 3 over a squared length of 4, giving
        /// 0.75.
        /// </summary>
        private static float ProjectPointToSegment(Vector3 flatPoint, SegmentInfo segment)
        {
            float sqrLength = (segment.flatB - segment.flatA).sqrMagnitude;
            if (sqrLength <= DistanceEpsilon)
            {
                return 0f;
            }

            return Mathf.Clamp01(Vector3.Dot(flatPoint - segment.flatA, segment.flatB - segment.flatA) / sqrLength);
        }

        /// <summary>
        /// Clamps a run distance to the run first, then to the footprint limits measured at that
        /// spot. Because the limits depend on the local tangent and normal, they are measured again
        /// at the new spot and applied once more. With no provider, only the run-length clamp
        /// applies. It returns false when the footprint cannot fit.
        /// </summary>
        private bool TryClampRunDistanceToFootprint(SegmentRun run, float requestedRunDistance, FootprintExtentsProvider getFootprintExtents, out float clampedRunDistance)
        {
            clampedRunDistance = Mathf.Clamp(requestedRunDistance, 0f, run.totalLength);
            if (getFootprintExtents == null)
            {
                return true;
            }

            SegmentInfo segment;
            float t;
            float minDistance;
            float maxDistance;
            if (!TryGetSegmentAtRunDistance(run, clampedRunDistance, out segment, out t) ||
                !TryGetFootprintRunLimits(run, segment, t, getFootprintExtents, out minDistance, out maxDistance))
            {
                return false;
            }

            clampedRunDistance = Mathf.Clamp(clampedRunDistance, minDistance, maxDistance);
            if (TryGetSegmentAtRunDistance(run, clampedRunDistance, out segment, out t))
            {
                if (!TryGetFootprintRunLimits(run, segment, t, getFootprintExtents, out minDistance, out maxDistance))
                {
                    return false;
                }

                clampedRunDistance = Mathf.Clamp(clampedRunDistance, minDistance, maxDistance);
            }

            return true;
        }

        /// <summary>
        /// Turns footprint extents along the tangent into an allowed range of run distances. A
        /// negative minimum needs that much room before the anchor, and a positive maximum needs
        /// that much after it. With a total length of 3, min -0.4 and max 0.6, the range is [0.4,
        /// 2.4]. Fails when the footprint is longer than the run; a tiny inversion collapses to the
        /// midpoint.
        /// </summary>
        private bool TryGetFootprintRunLimits(SegmentRun run, SegmentInfo segment, float t, FootprintExtentsProvider getFootprintExtents, out float minDistance, out float maxDistance)
        {
            minDistance = 0f;
            maxDistance = run.totalLength;
            Vector3 worldNormal = GetSegmentNormal(segment.current, segment.next, t);

            if (getFootprintExtents == null)
            {
                return true;
            }

            float minExtent;
            float maxExtent;
            if (!getFootprintExtents(segment.tangent, worldNormal, out minExtent, out maxExtent))
            {
                return false;
            }

            if (minExtent > maxExtent)
            {
                float swap = minExtent;
                minExtent = maxExtent;
                maxExtent = swap;
            }

            // Only the portion reaching past the anchor counts; extents on the same side as the
            // anchor cost nothing.
            float startLoss = Mathf.Max(0f, -minExtent);
            float endLoss = Mathf.Max(0f, maxExtent);
            if (startLoss + endLoss > run.totalLength + DistanceEpsilon)
            {
                return false;
            }

            minDistance = Mathf.Clamp(startLoss, 0f, run.totalLength);
            maxDistance = Mathf.Clamp(run.totalLength - endLoss, 0f, run.totalLength);
            if (maxDistance < minDistance)
            {
                if (minDistance - maxDistance > DistanceEpsilon)
                {
                    return false;
                }

                float mid = (minDistance + maxDistance) * 0.5f;
                minDistance = mid;
                maxDistance = mid;
            }

            return true;
        }

        /// <summary>
        /// Finds the first segment whose end, plus a small tolerance, reaches the target distance,
        /// and gives the parameter within it. With lengths 1 and 2, distance 1.5 lands in the
        /// second segment at t = 0.5 / 2 = 0.25. The last segment catches any remainder.
        /// </summary>
        private static bool TryGetSegmentAtRunDistance(SegmentRun run, float runDistance, out SegmentInfo segment, out float t)
        {
            segment = new SegmentInfo();
            t = 0f;
            if (run == null || run.segments.Count == 0)
            {
                return false;
            }

            float targetDistance = Mathf.Clamp(runDistance, 0f, run.totalLength);
            for (int i = 0; i < run.segments.Count; i++)
            {
                SegmentInfo candidate = run.segments[i];
                float localDistance = targetDistance - candidate.runStartDistance;
                bool isLast = i == run.segments.Count - 1;
                if (isLast || localDistance <= candidate.length + DistanceEpsilon)
                {
                    segment = candidate;
                    t = candidate.length > DistanceEpsilon ? Mathf.Clamp01(localDistance / candidate.length) : 0f;
                    return true;
                }
            }

            segment = run.segments[run.segments.Count - 1];
            t = 1f;
            return true;
        }

        /// <summary>
        /// Shifts the request up by 1 when the segment wraps and the request lies before its start.
        /// It then accepts positions within LoopEndEpsilon of the range, clamping t into [0,1].
        /// With start 0.9, end 1.1 and request 0.05, the shifted request 1.05 gives t 0.75.
        /// </summary>
        private bool TryGetTForNormalizedPosition(SegmentInfo segment, float requestedPosition, out float t)
        {
            float comparablePosition = requestedPosition;
            if (comparablePosition < segment.startNormalized && segment.endNormalized > 1f)
            {
                comparablePosition += 1f;
            }

            if (comparablePosition < segment.startNormalized - LoopEndEpsilon || comparablePosition > segment.endNormalized + LoopEndEpsilon)
            {
                t = 0f;
                return false;
            }

            float span = segment.endNormalized - segment.startNormalized;
            t = span > DistanceEpsilon ? Mathf.Clamp01((comparablePosition - segment.startNormalized) / span) : 0f;
            return true;
        }

        /// <summary>
        /// Tries the clamped start and end of each run and keeps the one whose normalized position
        /// is circularly nearest the request; on ties the earlier candidate wins.
        /// </summary>
        private bool TryEvaluateClosestClampedEndpoint(List<SegmentRun> runs, float requestedPosition, FootprintExtentsProvider getFootprintExtents, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            bool found = false;
            float bestDistance = float.PositiveInfinity;
            for (int r = 0; r < runs.Count; r++)
            {
                SegmentRun run = runs[r];
                TryAddClampedEndpointCandidate(run, 0f, requestedPosition, getFootprintExtents, ref found, ref bestDistance, ref result);
                TryAddClampedEndpointCandidate(run, run.totalLength, requestedPosition, getFootprintExtents, ref found, ref bestDistance, ref result);
            }

            return found;
        }

        /// <summary>
        /// Updates the shared best result through refs. A candidate is skipped if clamping fails
        /// or, with a provider, if it carries no footprint extents.
        /// </summary>
        private void TryAddClampedEndpointCandidate(SegmentRun run, float requestedRunDistance, float requestedPosition, FootprintExtentsProvider getFootprintExtents, ref bool found, ref float bestDistance, ref ClipOnController.PathResult result)
        {
            float clampedRunDistance;
            SegmentInfo segment;
            float t;
            if (!TryClampRunDistanceToFootprint(run, requestedRunDistance, getFootprintExtents, out clampedRunDistance) ||
                !TryGetSegmentAtRunDistance(run, clampedRunDistance, out segment, out t))
            {
                return;
            }

            Vector3 flat = Vector3.Lerp(segment.flatA, segment.flatB, t);
            ClipOnController.PathResult candidate = CreateRunResult(run, segment, t, flat, 0f, getFootprintExtents);
            if (getFootprintExtents != null && !candidate.hasFootprintClamp)
            {
                return;
            }

            // Compares by normalized loop position rather than spatial distance, so the nearest
            // endpoint wraps across the seam.
            float distance = NormalizedCircularDistance(requestedPosition, candidate.normalizedPosition);
            if (found && distance >= bestDistance)
            {
                return;
            }

            result = candidate;
            bestDistance = distance;
            found = true;
        }

        /// <summary>
        /// Uses the same normal interpolation and fallback as CreateResult, so footprint limits see
        /// the same normal the final result reports.
        /// </summary>
        private Vector3 GetSegmentNormal(PathSample current, PathSample next, float t)
        {
            Vector3 normalA = FlattenDirection(transform.TransformDirection(current.localNormal));
            Vector3 normalB = FlattenDirection(transform.TransformDirection(next.localNormal));
            Vector3 flatNormal = Vector3.Lerp(normalA, normalB, t);
            if (flatNormal.sqrMagnitude < DistanceEpsilon)
            {
                flatNormal = normalA.sqrMagnitude > DistanceEpsilon ? normalA : Vector3.forward;
            }

            return flatNormal.normalized;
        }

        /// <summary>
        /// Rejects segments of near-zero flat length and those whose end normals differ beyond the
        /// 0.85 dot limit. The closing segment must also pass the length-ratio check against the
        /// segment before it.
        /// </summary>
        private bool IsSegmentUsable(PathSample[] samples, int index, int nextIndex, PathSample current, PathSample next, Vector3 flatA, Vector3 flatB)
        {
            if ((flatB - flatA).sqrMagnitude <= DistanceEpsilon)
            {
                return false;
            }

            Vector3 normalA = FlattenDirection(transform.TransformDirection(current.localNormal));
            Vector3 normalB = FlattenDirection(transform.TransformDirection(next.localNormal));
            if (Vector3.Dot(normalA, normalB) < UsableSegmentNormalDot)
            {
                return false;
            }

            return nextIndex != 0 || IsClosingSegmentUsable(samples, index, flatA, flatB);
        }

        /// <summary>
        /// Fallback for TryEvaluate that returns the usable-segment endpoint circularly nearest the
        /// requested position. The first candidate is always taken through the found flag, and
        /// later ones need to be strictly closer.
        /// </summary>
        private bool TryEvaluateClosestUsableEndpoint(PathSample[] samples, float requestedPosition, out ClipOnController.PathResult result)
        {
            result = new ClipOnController.PathResult();
            bool found = false;
            float bestDistance = float.PositiveInfinity;

            for (int i = 0; i < samples.Length; i++)
            {
                int nextIndex = (i + 1) % samples.Length;
                PathSample current = samples[i];
                PathSample next = samples[nextIndex];
                Vector3 flatA = Flatten(transform.TransformPoint(current.localPosition));
                Vector3 flatB = Flatten(transform.TransformPoint(next.localPosition));

                if (!IsSegmentUsable(samples, i, nextIndex, current, next, flatA, flatB))
                {
                    continue;
                }

                float startPosition = Mathf.Repeat(current.normalizedPosition, 1f);
                // The closing segment's end is reported at 1, matching the range used by
                // TryCreateSegmentInfo.
                float endPosition = nextIndex == 0 ? 1f : Mathf.Repeat(next.normalizedPosition, 1f);
                float startDistance = NormalizedCircularDistance(requestedPosition, startPosition);
                if (!found || startDistance < bestDistance)
                {
                    CreateEndpointResult(current, startPosition, out result);
                    bestDistance = startDistance;
                    found = true;
                }

                float endDistance = NormalizedCircularDistance(requestedPosition, endPosition);
                if (endDistance < bestDistance)
                {
                    CreateEndpointResult(next, endPosition, out result);
                    bestDistance = endDistance;
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Distance on a loop of length 1; 0.95 and 0.05 are 0.9 apart directly but 0.1 apart
        /// across the seam, which is returned.
        /// </summary>
        private static float NormalizedCircularDistance(float a, float b)
        {
            a = Mathf.Repeat(a, 1f);
            b = Mathf.Repeat(b, 1f);
            float directDistance = Mathf.Abs(a - b);
            return Mathf.Min(directDistance, 1f - directDistance);
        }

        /// <summary>
        /// Accepts the closing segment only if its length is at most 2.5 times the previous
        /// segment's. With a previous length of 0.2, a closing length of 0.4 passes and 0.6 does
        /// not. A zero-length previous segment requires a zero-length closing segment. Index 0 has
        /// no previous segment and is rejected.
        /// </summary>
        private bool IsClosingSegmentUsable(PathSample[] samples, int index, Vector3 flatLast, Vector3 flatFirst)
        {
            if (index <= 0)
            {
                return false;
            }

            Vector3 previous = Flatten(transform.TransformPoint(samples[index - 1].localPosition));
            float ordinaryDistance = Vector3.Distance(previous, flatLast);
            float closingDistance = Vector3.Distance(flatLast, flatFirst);
            if (ordinaryDistance <= DistanceEpsilon)
            {
                return closingDistance <= DistanceEpsilon;
            }

            return closingDistance <= ordinaryDistance * MaxClosingSegmentMultiplier;
        }

        /// <summary>
        /// Horizontal distance only; the heights of both points are ignored.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        /// <summary>
        /// Drops height so path math runs on the XZ plane.
        /// </summary>
        private static Vector3 Flatten(Vector3 value)
        {
            return new Vector3(value.x, 0f, value.z);
        }

        /// <summary>
        /// Returns a unit horizontal direction, or forward when the input is vertical or near zero,
        /// so the result is never zero length.
        /// </summary>
        private static Vector3 FlattenDirection(Vector3 value)
        {
            value.y = 0f;
            return value.sqrMagnitude > DistanceEpsilon ? value.normalized : Vector3.forward;
        }
        /// <summary>
        /// Supplies footprint extents along the given tangent for the given normal. Returning false
        /// means no extents are available, and callers swap min and max when they arrive reversed.
        /// </summary>
        public delegate bool FootprintExtentsProvider(Vector3 worldTangent, Vector3 worldNormal, out float minExtent, out float maxExtent);

        /// <summary>
        /// A stretch of consecutive usable segments; totalLength is the sum of their flat lengths.
        /// </summary>
        private sealed class SegmentRun
        {
            public readonly List<SegmentInfo> segments = new List<SegmentInfo>();
            public float totalLength;
        }

        /// <summary>
        /// Cached flat geometry for one segment between a sample and the next one in the loop.
        /// </summary>
        private struct SegmentInfo
        {
            public int index;
            public int nextIndex;
            public PathSample current;
            public PathSample next;
            public Vector3 worldA;
            public Vector3 worldB;
            public Vector3 flatA;
            public Vector3 flatB;
            public Vector3 tangent;
            public float length;
            /// <summary>
            /// Set only by AppendSegmentToRun; it is the run length accumulated before this
            /// segment.
            /// </summary>
            public float runStartDistance;
            public float startNormalized;
            /// <summary>
            /// Can exceed 1 when the segment crosses the loop seam, and
            /// TryGetTForNormalizedPosition relies on that to detect wrapping.
            /// </summary>
            public float endNormalized;
        }

        private struct SurfaceQuery
        {
            public Vector3 worldPoint;
            public Vector3 worldNormal;
            /// <summary>
            /// Records whether the surface came from this object's own collider rather than a
            /// child's.
            /// </summary>
            public bool usedBroadRootCollider;
        }
    }
}
