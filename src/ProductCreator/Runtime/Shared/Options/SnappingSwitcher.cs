/*
 * Option listing snap points, each with one object for the free state and one for the snapped
 * state, plus a default flag.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class SnappingSwitcher : ProductOptionBaseWithLocalizationKey
    {
        [Serializable]
        public class SnappingPoint
        {
            public Transform snapPoint;
            public GameObject activateWhenFree;
            public GameObject activateWhenSnapped;
        }

        public bool defaultValue;

        public SnappingPoint[] snappingPoints;
    }
}
