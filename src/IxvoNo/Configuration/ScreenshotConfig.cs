/*
 * Screenshot settings embedded in ClientConfig: texture sizes, format, JPEG quality, render delay,
 * resolutions and watermark.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class ScreenshotConfig
	{
		public int fallbackTextureSizeForScreenshot = 2048;
		public int maxResolutionAllowedForMobiles = 2048;
		public ImageFormat imageFormat = ImageFormat.PNG;
		public float timeDelayToCompleteRendering = 1f;
		public int jpegCompressionQuality = 90;

		public Vector2Int[] screenshotResolutions;
		public Vector2Int thumbnailResolution;

		public bool showGridLinesToggleOnScreenshotScreen;
		public Watermark watermark;
		public bool transparentBackground;
		public bool externalRendererSkipsRendering;
	}

	/// <summary>
	/// A struct, so ScreenshotConfig and VideoRecordConfig each hold an independent watermark
	/// value.
	/// </summary>
	[Serializable]
	public struct Watermark
	{
		public bool addTeamLogoAsWatermark;
		public Rect placeholderNormalizedPosition;
	}
}
