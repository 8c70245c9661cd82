/*
 * Serves build settings to the rest of the app as a ScriptableObject. Every member except
 * GetCloudBuildManifest reads one field or method of Root.Root.ClientConfig cast to BuildConfig
 * and returns it unchanged. Nothing is cached, so each call reflects the current client config.
 * Because the cast uses "as", a ClientConfig that is not a BuildConfig becomes null, and these
 * accessors then throw NullReferenceException.
 */
using UnityEngine;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Localization;
using IxvoNo.Root;
using UnityEngine.Video;

namespace IxvoNo.Common
{
    /// <summary>
    /// The attribute carries this asset's resource path string; the class holds no serialized
    /// fields of its own.
    /// </summary>
    [ResourcesPath("Configurations/Configuration")]
    public class Configuration : ScriptableObject
    {
        //flags for new settings
        public bool GetAllowSharedSettingsEditingFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).allowSharedSettingsEditing;
        }
        
        /// <summary>
        /// Returns the manifest text as-is, or null when no resource loads under that name.
        /// LogKeeper pastes this text into its device info and writes a not-found line when it gets
        /// null.
        /// </summary>
        public string GetCloudBuildManifest()
        {
            var manifestAsset = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
            if (manifestAsset == null) return null;
            return manifestAsset.text;
        }
        
        public bool GetFlagForUseBundlesTesterVersion()
        {
            return (Root.Root.ClientConfig as BuildConfig).useBundlesTesterVersion;
        }
        
        /// <summary>
        /// The properties and the Get methods behave the same way; both read the live config on
        /// every call.
        /// </summary>
        public bool DocViewerMode
        {
            get { return (Root.Root.ClientConfig as BuildConfig).docViewerMode; }
        }

        public bool ExternalRendererMode
        {
            get { return (Root.Root.ClientConfig as BuildConfig).externalRendererMode; }
        }

        public bool PreloadProductBundles
        {
            get { return (Root.Root.ClientConfig as BuildConfig).preloadProductBundles; }
        }

        public GameObject SceneEnvironmentPrefab
        {
            get { return (Root.Root.ClientConfig as BuildConfig).SceneEnvironmentPrefab; }
        }
        
        /// <summary>
        /// Unlike its neighbours, this calls a method on BuildConfig instead of reading a field, so
        /// any choice of sprite is made there.
        /// </summary>
        public Sprite GetSplashScreenSprite()
        {
            return (Root.Root.ClientConfig as BuildConfig).GetSplashScreenSprite();
        }
        
        public VideoClip GetSplashScreenAnimation()
        {
            return (Root.Root.ClientConfig as BuildConfig).splashScreenAnimation;
        }
        
        public Sprite GetWelcomeFormHeaderSprite()
        {
            return (Root.Root.ClientConfig as BuildConfig).WelcomeFormHeader;
        }
        
        public CustomLocalization[] GetCustomLocalizations()
        {
            return (Root.Root.ClientConfig as BuildConfig).CustomLocalizations;
        }
        
        public string GetTutorialCustomPath()
        {
            return (Root.Root.ClientConfig as BuildConfig).TutorialCustomPath;
        }
        
        public bool GetAllowSignUpFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).allowSignUp;
        }
        
        public bool GetShowAboutPageFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).showAboutPage;
        }
        
        public bool GetShowCustomerNumberAndRegionCodeFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).showCustomerNumberAndRegionCode;
        }
        
        public bool GetAutoUpdateClientFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).AutoUpdateClient;
        }
        
        /// <summary>
        /// These four return strings stored in the build config under SettingsKey names unchanged;
        /// no lookup of those keys happens here.
        /// </summary>
        public string GetSettingsKeyForWindowsVersionAvailableCheck()
        {
            return (Root.Root.ClientConfig as BuildConfig).SettingsKeyForWindowsVersionAvailableCheck;
        }
        
        public string GetSettingsKeyForWindowsVersionDownloadLink()
        {
            return (Root.Root.ClientConfig as BuildConfig).SettingsKeyForWindowsVersionDownloadLink;
        }

        public string GetSettingsKeyForMacOSVersionAvailableCheck()
        {
            return (Root.Root.ClientConfig as BuildConfig).SettingsKeyForMacOSVersionAvailableCheck;
        }
        
        public string GetSettingsKeyForMacOSVersionDownloadLink()
        {
            return (Root.Root.ClientConfig as BuildConfig).SettingsKeyForMacOSVersionDownloadLink;
        }

        /// <summary>
        /// This flag is read together with the Windows thumbprint and the macOS team id below; this
        /// class only returns the three values and does no checking itself.
        /// </summary>
        public bool GetVerifyInstallerSignatureFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).VerifyInstallerSignature;
        }
        public string GetWindowsInstallerSignerThumbprint()
        {
            return (Root.Root.ClientConfig as BuildConfig).WindowsInstallerSignerThumbprint;
        }
        public string GetMacOSInstallerTeamId()
        {
            return (Root.Root.ClientConfig as BuildConfig).MacOSInstallerTeamId;
        }
        public bool GetShowCSVImportForTeamSummaryReportFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).showCSVImportForTeamSummaryReport;
        }

        public bool GetShowDebugToolsFlag()
        {
            return (Root.Root.ClientConfig as BuildConfig).showDebugTools;
        }
    }
}
