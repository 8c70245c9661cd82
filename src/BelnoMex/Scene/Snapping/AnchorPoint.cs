/*
 * Single-position anchor that also shows one of two optional GameObjects depending on whether a
 * neighbour is snapped to it. Point-to-point matches measure the horizontal offset between
 * positions; matches against a bar reuse the bar's calculation with the offset reversed.
 */
using IxvoNo.Common;
using IxvoNo.Common.Serialization;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
    public class AnchorPoint : Anchor
    {
        private GameObject activateOnlyWhenFree;
        private GameObject activateOnlyWhenSnapped;
        
        public void Initialize(GameObject activateOnlyWhenFree, GameObject activateOnlyWhenSnapped, ClampConfig[] clampConfigs, float clampRotationPriority)
        {
            this.activateOnlyWhenFree = activateOnlyWhenFree;
            this.activateOnlyWhenSnapped = activateOnlyWhenSnapped;
            // Starts in the free look until the snapping controller reports neighbours.
            NotifyAboutSnappedNeighbour(false);
            SetClampConfigs(clampConfigs, clampRotationPriority);
        }

        public override Controller.SnapMatchInfo GetMatchInfo(Anchor other)
        {
            if (other is AnchorBar)
            {
                var barInfo = other.GetMatchInfo(this);
                // The bar measured from this point toward itself; negating makes the offset move
                // the bar onto this point, the same direction as the point-to-point branch.
                barInfo.snapOffset = -barInfo.snapOffset;
                barInfo.anchor1 = this;
                barInfo.anchor2 = other;
                return barInfo;
            }

            var movingPosition = other.transform.position;
            var thisPosition = transform.position;
            var snapOffset = (thisPosition - movingPosition);
            // Height is ignored, so points at different heights still snap and their distance is
            // measured in the horizontal plane only.
            snapOffset.y = 0;

            return new Controller.SnapMatchInfo()
            {
                success = true,
                anchor1 = this,
                anchor2 = other,
                snapDistanceSquared = snapOffset.sqrMagnitude,
                snapOffset = snapOffset,
                hasSnapLine = false,
                snapPoint = thisPosition
            };
        }

        public override void NotifyAboutSnappedNeighbour(bool hasNeighbours)
        {
            base.NotifyAboutSnappedNeighbour(hasNeighbours);

            if (activateOnlyWhenFree != null)
                activateOnlyWhenFree.SetActive(!hasNeighbours);

            if (activateOnlyWhenSnapped != null)
                activateOnlyWhenSnapped.SetActive(hasNeighbours);
        }
    }
}
