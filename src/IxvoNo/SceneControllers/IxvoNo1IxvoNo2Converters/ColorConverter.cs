/*
 * Adds a ProductControllerOptionColor beside each Color option under the prefab. It copies the
 * option's id, localization key, target renderer, material index, colour property name, default
 * colour and predefined colours.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using Color = ProductCreator.Runtime.Shared.Options.Color;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class ColorConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var colors = prefab.GetComponentsInChildren<Color>( true );
            foreach( var color in colors )
            {
                var productComponent = color.gameObject.AddComponent<ProductControllerOptionColor>();
                productComponent.ID = color.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( color.localizationKey );
                productComponent.RendererToApplyColor = color.targetRenderer;
                // The renderer, material index and property name are copied without checking that
                // the index is in range for the renderer's materials.
                productComponent.MaterialIndex = color.materialIndexInRenderer;
                productComponent.MaterialColorName = color.materialColorPropertyName;

                productComponent.DefaultColor = color.defaultValue;
                productComponent.PredefinedColors = color.predefinedColors;
            }
        }
    }
}
