/*
 * Converts clip-on data in two independent passes over the prefab. The first pass pairs each
 * ClipOnTarget with the ClippedOn on its GameObject. When both qualify, it adds a
 * ProductControllerClipOnTarget and a ProductControllerOptionClippedOn whose Target points at it.
 * The second pass turns every ClipOn into a ProductControllerOptionClipOn. It enables the stuck
 * settings only when an enabled ClipOnStuck sits on the same GameObject.
 */
using UnityEngine;
using ProductCreator.Runtime.Shared.Components;
using ProductCreator.Runtime.Shared.Options;
namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
	internal static class ClipOnConverter
	{
		[IxvoNo2ToIxvoNo1]
		internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
		{
			foreach (var clipOnTarget in prefab.GetComponentsInChildren<ClipOnTarget>(true))
			{
				// A target that fails the check receives neither legacy component.
				if (IsClippedOnTarget(clipOnTarget, out var clippedOn))
				{
					var oldClipOnTarget = clipOnTarget.gameObject.AddComponent<ProductControllerClipOnTarget>();
					oldClipOnTarget.pathSamples = clipOnTarget.pathSamples;
					// The new target is given the ClippedOn default state before the option
					// component is created.
					oldClipOnTarget.SetClippedOn(clippedOn.defaultValue);

					var oldClippedOn = clipOnTarget.gameObject.AddComponent<ProductControllerOptionClippedOn>();
					oldClippedOn.ID = clippedOn.optionId.ToString();
					oldClippedOn.NameKey = new DTS.Localization.LocalizationKeyKeeper(clippedOn.localizationKey);
					oldClippedOn.DefaultValue = clippedOn.defaultValue;
					oldClippedOn.Target = oldClipOnTarget;
				}
			}

			foreach (var clipOn in prefab.GetComponentsInChildren<ClipOn>(true))
			{
				var productComponent = clipOn.gameObject.AddComponent<ProductControllerOptionClipOn>();
				productComponent.ID = clipOn.optionId.ToString();
				productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper(clipOn.localizationKey);
				productComponent.AutoFaceNameKey = new DTS.Localization.LocalizationKeyKeeper(clipOn.autoFaceLocalizationKey);
				productComponent.PositionNameKey = new DTS.Localization.LocalizationKeyKeeper(clipOn.clipPositionLocalizationKey);
				productComponent.DefaultEnabled = clipOn.defaultEnabled;
				productComponent.DefaultAutoFace = clipOn.defaultAutoFace;
				productComponent.DefaultClipPosition = clipOn.defaultClipPosition;
				productComponent.DefaultManualYawOffset = clipOn.defaultManualYawOffset;
				productComponent.ClipPoint = clipOn.clipPoint;
				productComponent.ClipFace = clipOn.clipFace;
				productComponent.MaxAttachDistance = clipOn.maxAttachDistance;

				var clipOnStuck = clipOn.GetComponent<ClipOnStuck>();
				// A disabled ClipOnStuck counts as absent. In that case StuckAvailable,
				// DefaultStuck and ClampToTargetWidth keep the values the new component starts
				// with.
				if (clipOnStuck != null && clipOnStuck.enabled)
				{
					productComponent.StuckAvailable = true;
					productComponent.StuckNameKey = new DTS.Localization.LocalizationKeyKeeper(clipOnStuck.localizationKey);
					productComponent.DefaultStuck = clipOnStuck.defaultValue;
					productComponent.ClampToTargetWidth = true;
				}
			}
		}

		/// <summary>
		/// Returns true only when the target has at least two path samples and an enabled ClippedOn
		/// on the same GameObject. If the path check fails, clippedOn stays null. For example, a
		/// target with one sample returns false without looking for a ClippedOn.
		/// </summary>
		private static bool IsClippedOnTarget(ClipOnTarget clipOnTarget, out ClippedOn clippedOn)
		{
			clippedOn = null;
			if (clipOnTarget == null || clipOnTarget.pathSamples == null || clipOnTarget.pathSamples.Length < 2)
			{
				return false;
			}

			clippedOn = clipOnTarget.GetComponent<ClippedOn>();
			return clippedOn != null && clippedOn.enabled;
		}
	}
}
