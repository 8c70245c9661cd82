using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.CameraController
{
	public static class RenderTextureHelper
	{
		/// <summary>
		/// The size of a shot: the views that show what the user sees keep the screen's proportions, the plans and side
		/// views take the first configured screenshot resolution; the longer side never exceeds the fallback size, nor on
		/// mobile platforms the size allowed there.
		/// </summary>
		public static Vector2Int GetRenderTextureSizeByCameraShotType(ClientConfig clientConfig, CameraShotType cameraShotType)
		{
			var config = clientConfig.screenshotConfig;
			// Missing or empty resolutions also fall back to the screen size.
			Vector2Int size = cameraShotType == CameraShotType.Perspective || cameraShotType == CameraShotType.Orthographic
			                  || cameraShotType == CameraShotType.App
			                  || config.screenshotResolutions == null || config.screenshotResolutions.Length == 0
				? new Vector2Int(Screen.width, Screen.height)
				: config.screenshotResolutions[0];

			int limit = config.fallbackTextureSizeForScreenshot;
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				limit = Mathf.Min(limit, config.maxResolutionAllowedForMobiles);
			int longer = Mathf.Max(size.x, size.y);
			if (longer <= limit) return size;
			// The aspect is kept: 3840 × 2160 with a limit of 2048 gives 2048 × 1152.
			float scale = limit / (float)longer;
			return new Vector2Int(Mathf.RoundToInt(size.x * scale), Mathf.RoundToInt(size.y * scale));
		}
	}
}
