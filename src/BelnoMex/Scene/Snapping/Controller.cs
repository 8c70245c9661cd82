/*
 * Runs snapping between products through an AnchorCollection of registered anchors. When products
 * start moving, CreateSnapObjects marks each active anchor as moving or fixed and shows it.
 * RefreshSnapPointsIndicators then picks the closest moving-to-fixed match under snapDistance,
 * highlights its two anchors and returns the offset, and ProductsMovingFinished hides all anchors.
 * Registration changes schedule a neighbour pass, run once in LateUpdate, that tests every pair of
 * anchors from different owners and tells each anchor whether any match lies within
 * neighbourDetectDistance.
 */
using System;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms;
using UnityEngine;
using IxvoNo.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityExtensions.NodeSystem;
using UnityExtensions;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;
using IxvoNo.NodeSystem.Nodes;
using BelnoMex.Products.Clamps;
using UnityEngine.UI;

namespace BelnoMex.Scene.Snapping
{
    public class Controller : MonoBehaviour
    {
        /// <summary>
        /// Result of one anchor compared against another. snapDistanceSquared ranks candidate
        /// matches, and the snap line fields are filled only when hasSnapLine is true.
        /// </summary>
        public struct SnapMatchInfo
        {
            public bool success;
            public Anchor anchor1;
            public Anchor anchor2;
            public float snapDistanceSquared;
            public Vector3 snapOffset;
            public bool hasSnapLine;
            public Vector3 snapPoint;
            public Vector3 snapLineStart;
            public Vector3 snapLineEnd;
        }
        
        [SerializeField] private float snapDistance = 0.5f;
        [SerializeField] private float neighbourDetectDistance = 0.1f;
        [SerializeField] private float maxAngleBetweenBarsForParralelMatch = 5f;
        
        private bool neighboursRecalculationScheduled = false;
        private AnchorCollection anchorCollection;
        
        private void Awake()
        {
            anchorCollection = gameObject.AddMissingComponent<AnchorCollection>();
        }

        /// <summary>
        /// Clearing the flag before the pass means any number of Register, Unregister or schedule
        /// calls in one frame cause a single recalculation.
        /// </summary>
        private void LateUpdate()
        {
            if (neighboursRecalculationScheduled)
            {
                neighboursRecalculationScheduled = false;
                RefreshAnchorMatches();
            }
        }
        
        public void CreateSnapObjects(IEnumerable<ProductController> movingProducts)
        {
            anchorCollection.ClearNulls();

            foreach (SnappingAnchorInfo snappingAnchor in anchorCollection.AllSnappingAnchors)
            {
                // Anchors on inactive objects become Hidden, which keeps them out of every Active
                // enumeration used while snapping.
                if (!snappingAnchor.Anchor.gameObject.activeInHierarchy)
                {
                    snappingAnchor.Anchor.SetState(Anchor.States.Hidden);
                    continue;
                }
                bool isMoving = false;
                foreach (ProductController productController in movingProducts)
                    if (snappingAnchor.Owner == productController)
                    {
                        isMoving = true;
                        break;
                    }
                // An anchor counts as moving when its owner is one of the moving products; the
                // rest become fixed targets.
                snappingAnchor.IsMovingObject = isMoving;
                snappingAnchor.Anchor.SetState(Anchor.States.Normal);
            }
        }

        public float GetMaxAngleBetweenBarsForParralelMatch() => maxAngleBetweenBarsForParralelMatch;

        public void ProductsMovingFinished()
        {
            anchorCollection.ClearNulls();

            // Hides every anchor, then recomputes neighbours immediately instead of waiting for
            // LateUpdate.
            foreach (SnappingAnchorInfo anchorInfo in anchorCollection.AllSnappingAnchors)
                anchorInfo.Anchor.SetState(Anchor.States.Hidden);

            RefreshAnchorMatches();
        }
        
        public void RefreshSnapPointsIndicators(out bool snapSuccess, out Vector3 snapOffset)
        {
            anchorCollection.ClearNulls();

            // Seeding the best distance with snapDistance squared accepts only matches strictly
            // closer than snapDistance: with 0.5 the limit is 0.25, so a match 0.4 away (0.16)
            // wins and one exactly 0.5 away does not. Ties keep the first match found.
            SnapMatchInfo result = new SnapMatchInfo
            {
                snapDistanceSquared = snapDistance * snapDistance,
                success = false
            };

            foreach (SnappingAnchorInfo movingAnchorInfo in anchorCollection.ActiveMovingSnappingAnchors)
                foreach (SnappingAnchorInfo fixedAnchorInfo in anchorCollection.ActiveFixedSnappingAnchors)
                {
                    Anchor fixedAnchor = fixedAnchorInfo.Anchor;
                    Anchor movingAnchor = movingAnchorInfo.Anchor;
                
                    SnapMatchInfo matchInfo = fixedAnchor.GetMatchInfo(movingAnchor);
                    if (matchInfo.success && matchInfo.snapDistanceSquared < result.snapDistanceSquared)
                        result = matchInfo;
                }

            // On a hit only the two matched anchors are highlighted; otherwise every active anchor
            // returns to Normal and snapOffset is the default zero vector.
            if (result.success)
                foreach (SnappingAnchorInfo snappingAnchor in anchorCollection.ActiveSnappingAnchors)
                {
                    bool highlighted = snappingAnchor.Anchor == result.anchor1 || snappingAnchor.Anchor == result.anchor2;
                    snappingAnchor.Anchor.SetState(highlighted ? Anchor.States.Highlighted : Anchor.States.Normal);
                }
            else
                foreach (SnappingAnchorInfo snappingAnchor in anchorCollection.ActiveSnappingAnchors)
                {
                    snappingAnchor.Anchor.SetState(Anchor.States.Normal);
                }
            
            snapSuccess = result.success;
            snapOffset = result.snapOffset;
        }

        public void Register(ProductController productController, string optionInstanceId, IEnumerable<Anchor> snappingAnchors)
        {
            anchorCollection.Register(productController, optionInstanceId, snappingAnchors);
            neighboursRecalculationScheduled = true;
        }

        public void Unregister(string optionInstanceId)
        {
            anchorCollection.Unregister(optionInstanceId);
            neighboursRecalculationScheduled = true;
        }

        public void ScheduleNeighboursRecalculation()
        {
            neighboursRecalculationScheduled = true;
        }
        
        
        
        /// <summary>
        /// Reusable lists that keep the neighbour pass from allocating new lists each time.
        /// </summary>
        private List<SnapMatchInfo> cache_SnapMatchInfo = new List<SnapMatchInfo>();
        private List<SnappingAnchorInfo> cache_SnappingAnchorInfo = new List<SnappingAnchorInfo>();
        private List<Anchor> cache_Anchor = new List<Anchor>();
        
        
        private void RefreshAnchorMatches()
        {
            // AddRange runs the lazy GrabAllAnchorMatches to its end, which is also when that
            // method clears its own cache list.
            cache_SnapMatchInfo.AddRange(GrabAllAnchorMatches());
            NotifyAnchorPointsAboutNeighbours(cache_SnapMatchInfo);
            cache_SnapMatchInfo.Clear();
        }

        private IEnumerable<SnapMatchInfo> GrabAllAnchorMatches()
        {
            cache_SnappingAnchorInfo.AddRange(anchorCollection.AllSnappingAnchors);
            // Starting j at i+1 compares each pair once, in one direction only. Anchors of the
            // same owner never match each other, and hidden anchors are included.
            for (int i = 0; i < cache_SnappingAnchorInfo.Count; i++)
            {
                var neighboursSearcher = cache_SnappingAnchorInfo[i];
                for (int j = i+1; j < cache_SnappingAnchorInfo.Count; j++)
                {
                    var other = cache_SnappingAnchorInfo[j];
                    if (neighboursSearcher.Owner == other.Owner)
                        continue;
                    SnapMatchInfo matchInfo = neighboursSearcher.Anchor.GetMatchInfo(other.Anchor);
                    if (matchInfo.success)
                        yield return matchInfo;
                }
            }
            cache_SnappingAnchorInfo.Clear();
        }
        
        private void NotifyAnchorPointsAboutNeighbours(List<SnapMatchInfo> allKnownMatches)
        {
            float neighbourDetectDistanceSquared = neighbourDetectDistance * neighbourDetectDistance;

            foreach (SnappingAnchorInfo anchorInfo in anchorCollection.AllSnappingAnchors)
                cache_Anchor.Add(anchorInfo.Anchor);
            foreach (SnapMatchInfo matchInfo in allKnownMatches)
            {
                // Inclusive test against neighbourDetectDistance squared: with 0.1 the limit is
                // 0.01, so a match exactly 0.1 away still counts.
                if (matchInfo.snapDistanceSquared <= neighbourDetectDistanceSquared)
                {
                    // Removing an anchor from the pending list notifies it once even if several
                    // matches involve it; whatever is left afterwards has no close neighbour.
                    if (cache_Anchor.Contains(matchInfo.anchor1))
                    {
                        cache_Anchor.Remove(matchInfo.anchor1);
                        matchInfo.anchor1.NotifyAboutSnappedNeighbour(true);
                    }
                    if (cache_Anchor.Contains(matchInfo.anchor2))
                    {
                        cache_Anchor.Remove(matchInfo.anchor2);
                        matchInfo.anchor2.NotifyAboutSnappedNeighbour(true);
                    }
                }
            }

            foreach (Anchor remainingAnchor in cache_Anchor)
                remainingAnchor.NotifyAboutSnappedNeighbour(false);
            
            cache_Anchor.Clear();
        }
    }
}
