/*
 * Component that holds one distance value for a path marker object.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Misc.ChristmasTrain
{
    public class PathMarker : MonoBehaviour
    {
        public float maxDistanceToNextMarker;
    }
}
