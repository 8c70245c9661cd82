/*
 * Option listing fixed states, each with a display value, a local position for transformToMove and
 * linked objects. It also holds a slider unit type and the index of the default state.
 */
using System;
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class DiscreteAnimation : ProductOptionBaseWithLocalizationKey
    {
        [Serializable]
        public struct State
        {
            public float displayValue;
            public Vector3 localPosition;
            public GameObject[] linkedObjects;
        }

        public Transform transformToMove;

        public SliderUnitType sliderUnitType;
        public State[] states;
        public int defaultStateIndex;
    }
}
