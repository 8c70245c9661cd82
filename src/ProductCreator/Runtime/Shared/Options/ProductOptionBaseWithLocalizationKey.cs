/*
 * Option base that adds a localization key string tagged with LocalizationKeyAttribute.
 */
namespace ProductCreator.Runtime.Shared.Options
{
    public class ProductOptionBaseWithLocalizationKey : ProductOptionBase
    {
        [LocalizationKey]
        public string localizationKey;
    }
}
