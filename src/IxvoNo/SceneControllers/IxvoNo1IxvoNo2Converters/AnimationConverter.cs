/*
 * Finds every Animation option under the prefab, inactive objects included, and adds a
 * ProductControllerOptionAnimation beside each one. It copies the option's id, localization key,
 * default value and animation reference.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using Animation = ProductCreator.Runtime.Shared.Options.Animation;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class AnimationConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var animations = prefab.GetComponentsInChildren<Animation>( true );
            foreach ( var animation in animations )
            {
                // The source Animation component stays in place, and the new component only
                // receives copies of its settings. optionId is stored in its string form as the
                // ID.
                var productComponent = animation.gameObject.AddComponent<ProductControllerOptionAnimation>();
                productComponent.ID = animation.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( animation.localizationKey );
                productComponent.DefaultValue = animation.defaultValue;

                productComponent.customAnimation = animation.animation;
            }
        }
    }
}
