/*
 * A UI theme asset that can be created from the IxvoNo/Theme Config menu. Each instance colour
 * defaults to the matching static Legacy colour. ClientConfig returns those same statics when no
 * theme is assigned, so a new asset and no asset show the same colours.
 */
using UnityEngine;

namespace IxvoNo.Configuration
{
	[CreateAssetMenu(menuName = "IxvoNo/Theme Config", fileName = "ThemeConfig")]
	public class ThemeConfig : ScriptableObject
	{
		public const string LegacyThemeId = "expand-ocean-scheme-b";
		/// <summary>
		/// Static readonly rather than const because Color is a struct and cannot be a compile-time
		/// constant.
		/// </summary>
		public static readonly Color LegacyPrimary = new Color(0.10196078f, 0.34117648f, 0.4392157f, 1f);
		public static readonly Color LegacyPrimarySoft = new Color(0.8039216f, 0.8784314f, 0.9098039f, 1f);
		/// <summary>
		/// Same channels as LegacyPrimarySoft, so the legacy theme shows no colour change on hover.
		/// </summary>
		public static readonly Color LegacyPrimarySoftHover = new Color(0.8039216f, 0.8784314f, 0.9098039f, 1f);
		public static readonly Color LegacyPrimaryPale = new Color(0.89411765f, 0.93333334f, 0.9490196f, 1f);
		public static readonly Color LegacyTextOnPrimary = Color.white;
		public static readonly Color LegacyAccentText = new Color(0.08627451f, 0.3137255f, 0.41568628f, 1f);
		public static readonly Color LegacyMuted = new Color(0.6039216f, 0.627451f, 0.6392157f, 1f);
		public static readonly Color LegacyLine = new Color(0.3647059f, 0.5764706f, 0.65882355f, 1f);
		public static readonly Color LegacyAvatarFill = new Color(0.8117647f, 0.8784314f, 0.9098039f, 1f);

		/// <summary>
		/// New assets carry LegacyThemeId until it is edited.
		/// </summary>
		public string themeId = LegacyThemeId;
		public Color primary = LegacyPrimary;
		public Color primarySoft = LegacyPrimarySoft;
		public Color primarySoftHover = LegacyPrimarySoftHover;
		public Color primaryPale = LegacyPrimaryPale;
		public Color textOnPrimary = LegacyTextOnPrimary;
		public Color accentText = LegacyAccentText;
		public Color muted = LegacyMuted;
		public Color line = LegacyLine;
		public Color avatarFill = LegacyAvatarFill;
	}
}
