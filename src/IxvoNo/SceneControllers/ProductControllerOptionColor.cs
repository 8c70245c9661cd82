/*
 * Colour option that recolours one material slot of a renderer. Awake replaces the material at
 * MaterialIndex with a new copy and writes the array back. ValueColor then reads and writes the
 * named colour property on that copy, so ValueColor depends on Awake having run. The colour is
 * serialized through Serializator, falling back to DefaultColor when parsing fails.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionColor : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public Renderer RendererToApplyColor;
        public int MaterialIndex;
        public string MaterialColorName;
        public Color DefaultColor;
        public Color[] PredefinedColors;

        Material changingMaterialInstance;

        protected override void Awake()
        {
            base.Awake();
            var mats = RendererToApplyColor.materials;
            // The copy is written back through the materials array because changing the returned
            // array alone does not update the renderer.
            changingMaterialInstance = new Material(mats[MaterialIndex]);
            mats[MaterialIndex] = changingMaterialInstance;
            RendererToApplyColor.materials = mats;
        }

        public Color ValueColor
        {
            get => changingMaterialInstance.GetColor(MaterialColorName);
            set => changingMaterialInstance.SetColor(MaterialColorName, value);
        }

        protected override string GetValue()
        {
            return Serializator.ColorToString(ValueColor);
        }

        protected override void SetValue(string newValue)
        {
            ValueColor = Serializator.TryStringToColor(newValue, out var color) ? color : DefaultColor;
        }
    }
}
