/*
 * Adds an IxvoNo.Train.PathMarker beside each shared PathMarker in a prefab hierarchy, inactive
 * objects included, and copies the maximum distance to the next marker.
 */
using IxvoNo.Train;
using ProductCreator.Runtime.Shared.Misc.ChristmasTrain;
using UnityEngine;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class PathMarkerConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            // Both imported namespaces define a PathMarker, so the full name selects the source
            // type.
            var allPathMarkers = prefab.GetComponentsInChildren<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.PathMarker>(true);
            foreach (var pathMarker in allPathMarkers)
            {
                var ixvoNo1PathMarker = pathMarker.gameObject.AddComponent<IxvoNo.Train.PathMarker>();
                ixvoNo1PathMarker.maxDistanceToNextMarker = pathMarker.maxDistanceToNextMarker;
            }
        }
    }
}
