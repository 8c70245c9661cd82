/*
 * Video capture settings embedded in ClientConfig: frame size, shot count, frame rate, length and
 * its own watermark.
 */
using System;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class VideoRecordConfig
	{
		public int width;
		public int height;
		public int cameraShotsCount;
		public float videoFrameRate;
		public float videoLength;
		public Watermark watermark;
		public bool externalRendererSkipsRendering = false;
	}
}
