namespace IxvoNo.DTS.Enums
{
    /// <summary>The keys of the settings shared by all users; they go on the wire by name.</summary>
    public enum SettingSharedKey
    {
        /// <summary>
        /// These go on the wire by name, so renaming or respelling a member changes the key it
        /// reads and writes.
        /// </summary>
        BundlesPackName_Production_Standalone,
        BundlesPackName_Production_WebGL,
        BundlesPackName_Tester_Standalone,
        BundlesPackName_Tester_WebGL,
        BundlesURL_Production_Standalone,
        BundlesURL_Production_WebGL,
        BundlesURL_Tester_Standalone,
        BundlesURL_Tester_WebGL,
        CrashlogRecepients,
        TestResultsRecepients,
        UserReportRecepients,
        config_envLightIntensity,
    }
}
