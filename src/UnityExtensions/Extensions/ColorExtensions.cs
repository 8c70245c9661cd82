using UnityEngine;

namespace UnityExtensions.Extensions
{
	/// <summary>Hue in degrees (any angle, wrapped into 0..360), saturation and value in 0..1.</summary>
	public static class ColorExtensions
	{
		/// <summary>
		/// Example: hue -30 wraps to 330, which becomes 0.9167. A hue of 720 wraps to 0.
		/// </summary>
		public static Color FromHSV(this float hue, float saturation, float value)
		{
			return Color.HSVToRGB(NormalizedHue(hue), saturation, value);
		}

		/// <summary>The hue at full saturation and value.</summary>
		public static Color ColorFromHue(this float hue)
		{
			return Color.HSVToRGB(NormalizedHue(hue), 1.0f, 1.0f);
		}

		/// <summary>{ hue in degrees 0..360, saturation, value }.</summary>
		public static float[] ToHSV(this Color color)
		{
			Color.RGBToHSV(color, out float hue, out float saturation, out float value);
			// RGBToHSV gives hue in 0..1. Scaling it to degrees matches what FromHSV expects.
			return new[] { hue * 360.0f, saturation, value };
		}

		/// <summary>"#RRGGBB".</summary>
		public static string ToWebString(this Color color)
		{
			// Each channel is clamped and scaled to 0..255. Alpha is left out of the string.
			Color32 color32 = color;
			return string.Format("#{0:X2}{1:X2}{2:X2}", color32.r, color32.g, color32.b);
		}

		private static float NormalizedHue(float hue)
		{
			// Mathf.Repeat maps any angle into [0, 360).
			return Mathf.Repeat(hue, 360.0f) / 360.0f;
		}
	}
}
