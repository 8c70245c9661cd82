/*
 * A per-client asset that gathers branding images, icons, build identifiers, theme, server and
 * document settings, screenshot and video settings, and feature flags. The document, screenshot
 * and video settings are plain serializable classes, so Unity stores them inside this asset, while
 * the theme and server settings are references to separate assets. Theme colour getters fall back
 * to the ThemeConfig legacy statics when no theme asset is assigned. The server config and splash
 * sprite are private serialized fields that are reached only through virtual getters, so a
 * subclass can supply other values.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace IxvoNo.Configuration
{
	public class ClientConfig : ScriptableObject
	{
		[Header("Client branding")]
		public Texture2D brandLogoTexture;
		public Sprite brandLogoAsSprite;
		/// <summary>
		/// Private but serialized; code outside the class reads it through GetSplashScreenSprite,
		/// so an override of that method replaces it everywhere.
		/// </summary>
		[SerializeField] Sprite splashScreenSprite;

		public string defaultIconPath;
		/// <summary>
		/// Serializable so each entry of alternateIcons is stored inline in this asset with its
		/// platform flags, its two size bounds and its path.
		/// </summary>
		[Serializable]
		public struct AlternateIcon
		{
			[Header("Platforms")]
			public bool standalone;
			public bool webgl;
			public bool android;
			public bool ios;
			public bool others;

			[Header("Sizes")]
			public int iconSizeFrom;
			public int iconSizeTo;

			[Header("Icon")]
			public string iconPath;
		}
		public AlternateIcon[] alternateIcons;
		public string iOSSplashScreenPath;
		public string AndroidSplashScreenPath;

		[Header("Theme")]
		public ThemeConfig themeConfig;

		[Header("Build settings shared")]
		public string companyName;
		public string productName;

		[Header("Build settings Android")]
		public string bundleIdentifierAndroid;
		public string buildFileNameForAndoird;
		public string androidKeystoreName;
		public string androidKeyaliasName;

		[Header("Build settings iOS")]
		public string bundleIdentifierIOS;
		public string buildFileNameForIOS;

		[Header("Build settings Windows")]
		public string productNameForWindowsInstaller;
		public string publisherNameForWindowsInstaller;
		public string buildFileNameForWindows;

		[Header("Build settings macOS")]
		public string bundleIdentifierMac;
		public string buildFileNameForMacOS;

		[Header("Misc")]
		[SerializeField] ServerConfig serverInfo;
		/// <summary>
		/// These three are [Serializable] classes, not assets, so each ClientConfig holds its own
		/// copy of their values.
		/// </summary>
		public DocumentConfig documentConfig;
		public ScreenshotConfig screenshotConfig;
		public VideoRecordConfig videoRecordConfig;

		[Header("Application settings:")]
		public bool allowSharedSettingsEditing;

		public string TutorialCustomPath;

		public bool docViewerMode = false;

		public bool externalRendererMode = false;

		public bool allowSignUp = false;

		public bool showAboutPage;

		public bool showCustomerNumberAndRegionCode = false;

		public bool useBundlesTesterVersion;
		public bool showCSVImportForTeamSummaryReport = false;

		public bool showDebugTools = false;

		public VideoClip splashScreenAnimation;

		public Sprite WelcomeFormHeader;

		public GameObject SceneEnvironmentPrefab;

		public bool AutoUpdateClient = false;

		[Header("Update installer signature verification")]
		public bool VerifyInstallerSignature = true;
		public string SettingsKeyForWindowsVersionAvailableCheck;
		public string SettingsKeyForWindowsVersionDownloadLink;
		public string SettingsKeyForMacOSVersionAvailableCheck;
		public string SettingsKeyForMacOSVersionDownloadLink;
		public string WindowsInstallerSignerThumbprint;
		public string MacOSInstallerTeamId;
		public bool preloadProductBundles = true;

		/// <summary>
		/// Uses Unity's overloaded != on the asset reference, so an unassigned or missing
		/// ThemeConfig both give LegacyPrimary; the other theme getters follow the same pattern.
		/// </summary>
		public Color GetThemePrimaryColor()
		{
			return themeConfig != null ? themeConfig.primary : ThemeConfig.LegacyPrimary;
		}

		public Color GetThemePrimarySoftColor()
		{
			return themeConfig != null ? themeConfig.primarySoft : ThemeConfig.LegacyPrimarySoft;
		}

		public Color GetThemePrimarySoftHoverColor()
		{
			return themeConfig != null ? themeConfig.primarySoftHover : ThemeConfig.LegacyPrimarySoftHover;
		}

		public Color GetThemePrimaryPaleColor()
		{
			return themeConfig != null ? themeConfig.primaryPale : ThemeConfig.LegacyPrimaryPale;
		}

		public Color GetThemeTextOnPrimaryColor()
		{
			return themeConfig != null ? themeConfig.textOnPrimary : ThemeConfig.LegacyTextOnPrimary;
		}

		public Color GetThemeAccentTextColor()
		{
			return themeConfig != null ? themeConfig.accentText : ThemeConfig.LegacyAccentText;
		}

		public Color GetThemeMutedColor()
		{
			return themeConfig != null ? themeConfig.muted : ThemeConfig.LegacyMuted;
		}

		public Color GetThemeLineColor()
		{
			return themeConfig != null ? themeConfig.line : ThemeConfig.LegacyLine;
		}

		public Color GetThemeAvatarFillColor()
		{
			return themeConfig != null ? themeConfig.avatarFill : ThemeConfig.LegacyAvatarFill;
		}

		/// <summary>
		/// Virtual so a subclass can pick a server config by its own rule; the base simply returns
		/// the serialized serverInfo.
		/// </summary>
		public virtual ServerConfig GetServerConfig()
		{
			return serverInfo;
		}

		public virtual Sprite GetSplashScreenSprite()
		{
			return splashScreenSprite;
		}
	}
}
