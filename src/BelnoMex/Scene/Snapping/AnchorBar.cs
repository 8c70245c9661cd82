/*
 * Anchor spanning a segment from its own position to endOfBar. Initialize stretches the indicator
 * over that segment. GetMatchInfo snaps a non-bar anchor to the nearest point on the bar, or hands
 * a pair of bars to GetBarsIntersection. There, bars further apart in angle than the parallel
 * threshold snap at their crossing, while nearly parallel bars snap along their overlap, yielding
 * a snap line when the overlap has length.
 */
using IxvoNo.Common;
using IxvoNo.Common.Serialization;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using BelnoMex.Utility;
using UnityEngine;
using UnityExtensions.Extensions;

namespace BelnoMex.Scene.Snapping
{
    public class AnchorBar : Anchor
    {
        private Transform endOfBar;
        
        public void Initialize(Transform endOfBar, ClampConfig[] clampConfigs, float clampRotationPriority)
        {
            this.endOfBar = endOfBar;
            // Centres the indicator between the two ends, aims it along the bar and sets its local
            // z scale to the bar length; for ends at (0,0,0) and (0,0,2) it sits at (0,0,1) with
            // scale.z 2.
            indicatorTransform.position = (transform.position+endOfBar.position)*0.5f;
            indicatorTransform.rotation = Quaternion.LookRotation(transform.position-endOfBar.position);
            Vector3 scale = indicatorTransform.localScale;
            scale.z = (transform.position-endOfBar.position).magnitude;
            indicatorTransform.localScale = scale;
            SetClampConfigs(clampConfigs, clampRotationPriority);
        }

        public override Controller.SnapMatchInfo GetMatchInfo(Anchor other)
        {
            // The other bar is passed first, so in the result anchor1 is the other bar and anchor2
            // is this one.
            if (other is AnchorBar)
                return GetBarsIntersection(other as AnchorBar, this);

            Vector3 movingSnapPoint = other.transform.position;
            Vector3 fixedBarStart = this.transform.position;
            Vector3 fixedBarEnd = this.endOfBar.position;

            var nearestLinePoint = movingSnapPoint.GetClosestPointOnLine(fixedBarStart, fixedBarEnd);

            // Points from the other anchor to the nearest point found on this bar, so adding it to
            // the other anchor moves it onto the bar.
            var offset = nearestLinePoint - movingSnapPoint;
            
            return new Controller.SnapMatchInfo
            {
                success = true,
                anchor1 = this,
                anchor2 = other,
                snapDistanceSquared = offset.sqrMagnitude,
                snapOffset = offset,
                hasSnapLine = false,
                snapPoint = nearestLinePoint
            };
        }
        
        private static Controller.SnapMatchInfo GetBarsIntersection(AnchorBar bar1, AnchorBar bar2)
        {
            Vector3 bar1Start = bar1.transform.position;
            Vector3 bar1End = bar1.endOfBar.position;
            Vector3 bar1Direction = bar1End - bar1Start;

            Vector3 bar2Start = bar2.transform.position;
            Vector3 bar2End = bar2.endOfBar.position;
            Vector3 bar2Direction = bar2End - bar2Start;
            
            float angleBetweenBars = Vector3.Angle(bar1Direction, bar2Direction);

            // Vector3.Angle gives 0 to 180 degrees; folding with 180 minus the angle treats
            // opposite directions alike, so 177 degrees counts as 3 and, against a 5 degree
            // threshold, as parallel.
            float minAngle = Mathf.Min(angleBetweenBars, 180f-angleBetweenBars);
            bool barsAreNotParallel = minAngle > Core.SnappingController.GetMaxAngleBetweenBarsForParralelMatch();

            if (barsAreNotParallel)
            {
                var intersection = Vector3Helper.GetLinesIntersection(bar1Start, bar1End, bar2Start, bar2End);

                // No intersection from the helper is reported as a failed match with zero distance
                // and the first bar's start as snap point.
                if (intersection == null)
                {
                    return new Controller.SnapMatchInfo()
                    { 
                        success = false,
                        anchor1 = bar1,
                        anchor2 = bar2,
                        snapDistanceSquared = 0f,
                        snapOffset = Vector3.zero,
                        hasSnapLine = false,
                        snapPoint = bar1Start
                    };
                }
                else
                {
                    Vector3 movingSnapPoint = intersection.Value.line2point;
                    Vector3 fixedBarStart = intersection.Value.line1point;

                    // Offset from the point on bar1 to the point on bar2, so it moves bar1 onto
                    // bar2; its squared length ranks the match.
                    var offset = movingSnapPoint - fixedBarStart;

                    return new Controller.SnapMatchInfo()
                    {
                        success = true,
                        anchor1 = bar1,
                        anchor2 = bar2,
                        snapDistanceSquared = offset.sqrMagnitude,
                        snapOffset = movingSnapPoint - fixedBarStart,
                        hasSnapLine = false,
                        snapPoint = fixedBarStart
                    };
                }
            }
            else
            {
                Vector3Helper.LinesOverlappingResult overlap = Vector3Helper.GetLinesOverlapping(bar1Start, bar1End, bar2Start, bar2End);
                // A zero-length overlap snaps like a point match between the starts of the two
                // overlap ranges.
                if (overlap.overlappingLengthIsZero)
                {
                    var offset = overlap.line2overlappingRangeStart - overlap.line1overlappingRangeStart;
                    
                    return new Controller.SnapMatchInfo()
                    {
                        success = true,
                        anchor1 = bar1,
                        anchor2 = bar2,
                        snapDistanceSquared = offset.sqrMagnitude,
                        snapOffset = overlap.line2overlappingRangeStart - overlap.line1overlappingRangeStart,
                        hasSnapLine = false,
                        snapPoint = overlap.line1overlappingRangeStart
                    };
                }
                else
                {
                    // A real overlap also reports a snap line covering the overlap range on bar1,
                    // with its start and end taken from the range's end and start.
                    var offset = overlap.line2overlappingRangeStart - overlap.line1overlappingRangeStart;
                    
                    return new Controller.SnapMatchInfo()
                    {
                        success = true,
                        anchor1 = bar1,
                        anchor2 = bar2,
                        snapDistanceSquared = offset.sqrMagnitude,
                        snapOffset = overlap.line2overlappingRangeStart - overlap.line1overlappingRangeStart,
                        hasSnapLine = true,
                        snapLineEnd = overlap.line1overlappingRangeStart,
                        snapLineStart = overlap.line1overlappingRangeEnd
                    };
                }
            }
        }
    }
}
