/*
 * Adds a ProductControllerOptionMover beside each Mover option under the prefab and copies its
 * slider settings. These are the unit type, converted by the shared helper, the default value, the
 * moved transform, and both ends of its position and value ranges.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using Mover = ProductCreator.Runtime.Shared.Options.Mover;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class MoverConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var sliders = prefab.GetComponentsInChildren<Mover>( true );
            foreach( var slider in sliders )
            {
                var productComponent = slider.gameObject.AddComponent<ProductControllerOptionMover>();
                productComponent.ID = slider.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( slider.localizationKey );

                productComponent.SliderMode = Helpers.SliderUnitTypeConverter.Convert( slider.sliderUnitType );
                productComponent.defaultValue = slider.defaultValue;
                productComponent.movingTransform = slider.transformToMove;
                // The names change here: localPositionMin and localPositionMax become the start
                // and end positions, and valueMin and valueMax become minValue and maxValue. No
                // range check is made.
                productComponent.localPositionStart = slider.localPositionMin;
                productComponent.localPositionEnd = slider.localPositionMax;
                productComponent.minValue = slider.valueMin;
                productComponent.maxValue = slider.valueMax;
            }
        }
    }
}
