namespace IxvoNo.DTS.Enums
{
    /// <summary>The keys of a user's metadata; they go on the wire by name.</summary>
    public enum UserMetaDataKey
    {
        /// <summary>
        /// These go on the wire by name, so renaming a member changes its key.
        /// </summary>
        CustomerNumber,
        OfficeRegion,
        RegionCode,
        ScreenshotShowGridLinesToggleState,
        WorkboardState,
    }
}
