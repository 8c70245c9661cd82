/*
 * Option that pairs a value range (valueMin, valueMax) with two local positions for
 * transformToMove, plus a slider unit type and a default value.
 */
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class Mover : ProductOptionBaseWithLocalizationKey
    {
        public SliderUnitType sliderUnitType;
        public float defaultValue;

        public Transform transformToMove;
        public Vector3 localPositionMin;
        public Vector3 localPositionMax;
        public float valueMin;
        public float valueMax;
    }
}
