/*
 * Converts each DiscreteAnimation option under the prefab into a
 * ProductControllerOptionDiscreteAnimation. The slider unit type goes through the shared helper,
 * and the private Convert turns every state into a step.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using DiscreteAnimation = ProductCreator.Runtime.Shared.Options.DiscreteAnimation;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class DiscreteAnimationConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var sliders = prefab.GetComponentsInChildren<DiscreteAnimation>( true );
            foreach( var slider in sliders )
            {
                var productComponent = slider.gameObject.AddComponent<ProductControllerOptionDiscreteAnimation>();
                productComponent.ID = slider.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( slider.localizationKey );

                productComponent.movingTransform = slider.transformToMove;
                productComponent.SliderMode = Helpers.SliderUnitTypeConverter.Convert( slider.sliderUnitType );
                // Array.ConvertAll keeps the order of the states, so each state's index is also
                // its step index. That is why defaultStateIndex can be copied unchanged. A null
                // states array would make ConvertAll throw.
                productComponent.steps = System.Array.ConvertAll( slider.states, Convert );
                productComponent.defaultIndex = slider.defaultStateIndex;
            }
        }

        /// <summary>
        /// Builds one step per state, copying the display value, the local position and the linked
        /// objects straight across.
        /// </summary>
        private static ProductControllerOptionDiscreteAnimation.Step Convert( DiscreteAnimation.State state )
        {
            return new ProductControllerOptionDiscreteAnimation.Step
            {
                displayValue = state.displayValue,
                localPosition = state.localPosition,
                relatedObjects = state.linkedObjects
            };
        }
    }
}
