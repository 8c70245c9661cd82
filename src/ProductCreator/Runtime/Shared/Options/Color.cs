/*
 * Option that points at a renderer's material slot and a named color property, with a default
 * color and a set of preset colors.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class Color : ProductOptionBaseWithLocalizationKey
    {
        public Renderer targetRenderer;
        public int materialIndexInRenderer;

        public string materialColorPropertyName;

        public UnityEngine.Color defaultValue;
        public UnityEngine.Color[] predefinedColors;
    }
}
