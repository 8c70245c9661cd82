/*
 * Option that selects one of several discrete steps. Setting StepIndex moves movingTransform to
 * the step's local position, deactivates the related objects of every step, and reactivates only
 * the selected step's objects. It also starts a one-second timer that Update counts down before
 * calling SnappingController.ScheduleNeighboursRecalculation. The index is serialized as a float
 * string and rounded when loaded.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using BelnoMex.Core;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using static IxvoNo.SceneControllers.ProductControllerOptionDiscreteAnimation;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionDiscreteAnimation : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;

        [FormerlySerializedAs("Mode")]
        public IxvoNo.uGUIForms.Controls.SliderControl.SliderControlModes SliderMode;

        public Step[] steps;
        public int defaultIndex;
        public Transform movingTransform;

        int currentStepIndex = 0;
        float? timeLeftBeforeClampsUpdate = null;

        protected override void Awake()
        {
            base.Awake();
            if (movingTransform == null)
            {
                Debug.LogError("Missing Transform or 'Discrete Animation' component");
                return;
            }

            // With movingTransform missing, the error is logged and the default step is never
            // applied.
            StepIndex = defaultIndex;
        }

        public int StepIndex
        {
            get => currentStepIndex;
            set
            {
                // The index is stored even when out of range; that case logs an error, leaves
                // every related object inactive and leaves the position unchanged.
                currentStepIndex = value;

                if (steps != null)
                {
                    foreach (var step in steps)
                    {
                        if (step.relatedObjects != null)
                        {
                            foreach (var obj in step.relatedObjects)
                            {
                                obj.SetActive(false);
                            }
                        }
                    }
                }

                if (steps != null && value >= 0 && value < steps.Length)
                {
                    var step = steps[value];
                    movingTransform.localPosition = step.localPosition;

                    if (step.relatedObjects != null)
                    {
                        foreach (var obj in step.relatedObjects)
                        {
                            obj.SetActive(true);
                        }
                    }
                }
                else
                {
                    Debug.LogError("discrete animation: value is out of range: " + value);
                }

                // Each assignment restarts the timer, so quick successive changes trigger a single
                // recalculation one second after the last one.
                timeLeftBeforeClampsUpdate = 1f;
            }
        }

        public float GetDisplayValueForCurrentIndex()
        {
            // Out-of-range indices report 0 instead of a step's display value.
            return currentStepIndex >= 0 && currentStepIndex < steps.Length
                ? steps[currentStepIndex].displayValue
                : 0;
        }

        protected override void Update()
        {
            base.Update();
            if (timeLeftBeforeClampsUpdate != null)
            {
                timeLeftBeforeClampsUpdate -= Time.deltaTime;
                if (timeLeftBeforeClampsUpdate < 0)
                {
                    timeLeftBeforeClampsUpdate = null;
                    SnappingController.ScheduleNeighboursRecalculation();
                }
            }
        }

        /// <summary>
        /// Highest valid index, e.g. 4 steps give 3.
        /// </summary>
        public int MaxValue => steps.Length - 1;

        protected override string GetValue()
        {
            return Serializator.FloatToString(StepIndex);
        }

        protected override void SetValue(string newValue)
        {
            // A value such as "2.6" rounds to step 3; unparseable text selects defaultIndex.
            StepIndex = Mathf.RoundToInt(Serializator.TryStringToFloat(newValue, out var result) ? result : defaultIndex);
        }

        [Serializable]
        public struct Step
        {
            public float displayValue;
            public Vector3 localPosition;
            public GameObject[] relatedObjects;
        }
    }
}
