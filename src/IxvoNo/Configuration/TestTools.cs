/*
 * Developer and test switches serialized as a plain class. They cover a WebGL URL override, login
 * and bundle options, server update blocking, IPv4 and IPv6 toggles, auto-update per build or
 * editor, a document to open, a product to add on save, and debug output.
 */
using System;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class TestTools
	{
		[UnityEngine.Header("WebGL")]
		public string webglAbsoluteUrlOverride = "";

		[UnityEngine.Header("Hacks")]
		public bool enableSpyLogin;
		
		public bool downloadBundles = true;

		/// <summary>Use external prefab assets instead of streamed asset bundles. Overrides other settings.</summary>
		public bool useProductPrefabsInsteadOfBundles;

		public bool blockServerProductsAndCategoriesUpdate;
		public bool showHardResetButtonAtLoginScreen;

		public bool startSelfTestOnFiveClicksToVersion;

		/// <summary>
		/// Both address families are enabled by default; each can be turned off on its own.
		/// </summary>
		[UnityEngine.Header("Network")] public bool ipv4NetworkEnabled = true;
		public bool ipv6NetworkEnabled = true;
		public bool forceUseWebSocketInEditor;

		public bool showNetworkStatisticOngui;

		[UnityEngine.Header("Autoupdate")]
		public bool enableAutoupdateInBuild = true;
		public bool enableAutoupdateInEditor;

		[UnityEngine.Header("Document editor")]
		public bool openSpecificDocument;
		/// <summary>
		/// Both id strings default to Guid.Empty in its standard text form, paired with a bool that
		/// defaults to false.
		/// </summary>
		public string documentIdToOpen = Guid.Empty.ToString();
		public bool addExtraProductOnDocumentSave;
		public string productIdToAddOnDocumentSave = Guid.Empty.ToString();

		[UnityEngine.Header("Debug")]
		public bool debugUI = false;
		public bool saveScreenshotsCopyToAppFolder = false;
		public bool sendErrorReportsFromEditor = false;
	}
}
