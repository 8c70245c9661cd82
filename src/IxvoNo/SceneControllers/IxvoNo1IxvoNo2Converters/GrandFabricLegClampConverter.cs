/*
 * Converts each GrandFabricLegClamp option under the prefab into a
 * ProductControllerOptionGrandFabricLegClamp. It copies the option's keys, auto flag and zone
 * limits. Its option list becomes ProductControllerOptionOptions entries, using the same mapping
 * as OptionsConverter.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using IxvoNo.Links;
using ProductCreator.Runtime.Shared.Options;
using Option = ProductCreator.Runtime.Shared.Options.Options.Option;
using GrandFabricLegClamp = ProductCreator.Runtime.Shared.Options.GrandFabricLegClamp;
namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
	internal static class GrandFabricLegClampConverter
	{
		[IxvoNo2ToIxvoNo1]
		internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
		{
			var grandFabricLegClamps = prefab.GetComponentsInChildren<GrandFabricLegClamp>(true);
			foreach (var grandFabricLegClamp in grandFabricLegClamps)
			{
				var productComponent = grandFabricLegClamp.gameObject.AddComponent<ProductControllerOptionGrandFabricLegClamp>();
				productComponent.ID = grandFabricLegClamp.optionId.ToString();
				productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper(grandFabricLegClamp.localizationKey);
				productComponent.DefaultOptionKey = new DTS.Localization.LocalizationKeyKeeper(grandFabricLegClamp.defaultOptionLocalizationKey);
				productComponent.Options = System.Array.ConvertAll(grandFabricLegClamp.options, Convert);
				// The auto flag and both zone limits are copied unchanged. Nothing checks the
				// order of LeftZoneMax and RightZoneMin.
				productComponent.AutoFromClipPosition = grandFabricLegClamp.autoFromClipPosition;
				productComponent.LeftZoneMax = grandFabricLegClamp.leftZoneMax;
				productComponent.RightZoneMin = grandFabricLegClamp.rightZoneMin;
			}
		}

		/// <summary>
		/// Option is the nested Options.Option type, so each entry gets the same key, icon and
		/// switchable part as an entry of a plain Options component.
		/// </summary>
		private static ProductControllerOptionOptions.Option Convert(Option option)
		{
			return new ProductControllerOptionOptions.Option
			{
				NameKey = new DTS.Localization.LocalizationKeyKeeper(option.localizationKey),
				MaterialPreviewImage = option.icon,
				ActivatingObject = option.switchablePart
			};
		}
	}
}
