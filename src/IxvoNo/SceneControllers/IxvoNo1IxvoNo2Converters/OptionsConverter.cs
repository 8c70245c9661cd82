/*
 * Converts each Options component under the prefab into a ProductControllerOptionOptions. It
 * copies the id, name key and default option key, and builds one entry per listed option.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using Options = ProductCreator.Runtime.Shared.Options.Options;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class OptionsConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var optionses = prefab.GetComponentsInChildren<Options>( true );
            foreach( var options in optionses )
            {
                var productComponent = options.gameObject.AddComponent<ProductControllerOptionOptions>();
                productComponent.ID = options.optionId.ToString();
                productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( options.localizationKey );
                productComponent.DefaultOptionKey = new DTS.Localization.LocalizationKeyKeeper( options.defaultOptionLocalizationKey );
                // Array.ConvertAll keeps the option order, so each entry's position matches the
                // source. A null options array would make ConvertAll throw.
                productComponent.Options = System.Array.ConvertAll( options.options, Convert );
            }
        }

        /// <summary>
        /// Each entry keeps the option's localization key, uses its icon as the preview image and
        /// uses its switchable part as the object to activate.
        /// </summary>
        private static ProductControllerOptionOptions.Option Convert( Options.Option option )
        {
            return new ProductControllerOptionOptions.Option
            {
                NameKey = new DTS.Localization.LocalizationKeyKeeper( option.localizationKey ),
                MaterialPreviewImage = option.icon,
                ActivatingObject = option.switchablePart
            };
        }
    }
}
