namespace IxvoNo.DTS.Enums
{
    /// <summary>The keys of a team's metadata; they go on the wire by name.</summary>
    public enum TeamMetaDataKey
    {
        /// <summary>
        /// These go on the wire by name, so renaming a member changes its key.
        /// </summary>
        SummaryReportConfig,
        SummaryReportSettings,
    }
}
