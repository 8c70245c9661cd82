/*
 * ScriptableObject asset with an array of clamp setups, each holding snap-distance limits,
 * parallel and intersection clamps, and a per-side parallel count.
 */
using UnityEngine;

namespace BelnoMex.Products.Clamps
{
    public class ClampConfig : ScriptableObject
    {
        [System.Serializable]
        public struct ClampSetup
        {
            public float maxDistanceBetweenSnapsHorizontal;
            public float maxDistanceBetweenSnapsVertical;
            public Clamp parallelClamp;
            public Clamp intersectionClamp;
            public int parallelClampsCountPerSide;
        }

        public ClampSetup[] ClampSetups;
    }
}
