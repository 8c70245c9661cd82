/*
 * Turns each Artboards option under the prefab into a ProductControllerOptionBannerMulti on the
 * same GameObject. The entry method builds one BannerInfo per artboard. Each BannerInfo then
 * converts its predefined elements, mirrors and optional parts through the matching Convert
 * overload, which the compiler picks from the element type of the list being converted. Fields are
 * only copied, and no source component is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Artboard = ProductCreator.Runtime.Shared.Options.Artboards.Artboard;
using PredefinedElement = ProductCreator.Runtime.Shared.Options.Artboards.PredefinedElement;
using Mirror = ProductCreator.Runtime.Shared.Options.Artboards.Mirror;
using OptionalPart = ProductCreator.Runtime.Shared.Options.Artboards.OptionalPart;
namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
	internal static class ArtboardsConverter
	{
		[IxvoNo2ToIxvoNo1]
		internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
		{
			var artboardses = prefab.GetComponentsInChildren<ProductCreator.Runtime.Shared.Options.Artboards>(true);
			foreach (var artboards in artboardses)
			{
				var productComponent = artboards.gameObject.AddComponent<ProductControllerOptionBannerMulti>();
				productComponent.ID = artboards.optionId.ToString();
				// The array is wrapped in a List so that ConvertAll can return a List of
				// BannerInfo. A null artboards array would make the List constructor throw.
				productComponent.BannersInfo = new List<Artboard>(artboards.artboards).ConvertAll(Convert);
			}
		}

		private static ProductControllerOptionBannerMulti.BannerInfo Convert(Artboard artboard)
		{
			return new ProductControllerOptionBannerMulti.BannerInfo
			{
				bannerRenderer = artboard.renderer,
				materialIndex = artboard.materialIndex,
				keepTransparency = artboard.keepTransparency,
				unlitArtboard = artboard.unlitArtboard,

				artboardResolution = artboard.artboardResolution,
				ArtboardWidthScaledWith = (ProductControllerOptionBannerMulti.BannerInfo.ScaleMode)artboard.widthScaleWith,
				ArtboardHeightScaledWith = (ProductControllerOptionBannerMulti.BannerInfo.ScaleMode)artboard.heightScaleWith,

				buttonCanvas = artboard.buttonCanvas,
				activator = artboard.activatorButton,

				predefinedElements = new List<PredefinedElement>(artboard.predefinedElements).ConvertAll(Convert),
				mirrors = new List<Mirror>(artboard.mirrors).ConvertAll(Convert),
				optionalParts = new List<OptionalPart>(artboard.optionalParts).ConvertAll(Convert),
			};
		}

		private static IxvoNo.Data.ImageEditorElementForPrefab Convert(PredefinedElement predefinedElement)
		{
			return new IxvoNo.Data.ImageEditorElementForPrefab
			{
				Texture = predefinedElement.texture,
				RotationAngle = predefinedElement.rotation,
				AnchoredPosition = predefinedElement.position,
				SizeDelta = predefinedElement.size
			};
		}

		private static ProductControllerOptionBannerMulti.BannerArtboardImageMirror Convert(Mirror mirror)
		{
			return new ProductControllerOptionBannerMulti.BannerArtboardImageMirror
			{
				renderer = mirror.renderer,
				materialIndex = mirror.materialIndex,
				decreaseResolution = mirror.decreaseResolution,
				updateWhileEditing = mirror.updateWhileEditing
			};
		}

		private static ProductControllerOptionBannerMulti.BannerOptionalPart Convert(OptionalPart optionalPart)
		{
			return new ProductControllerOptionBannerMulti.BannerOptionalPart
			{
				partSide = (ProductControllerOptionBannerMulti.PlaneSide)optionalPart.side,
				partSize = optionalPart.size,
				linkToProductOption = new IxvoNo.Links.LinkToProductOption(optionalPart.optionIdThatSwitchesPart.ToString())
			};
		}
	}
}
