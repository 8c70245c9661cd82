namespace IxvoNo.DTS.Enums
{
    /// <summary>The keys of a user's private settings; they go on the wire by name.</summary>
    public enum SettingPrivateKey
    {
        /// <summary>
        /// These go on the wire by name, so renaming a member changes its key, while reordering
        /// does not.
        /// </summary>
        LocalizationSettings,
        ProjectionsToInclude,
        RequestQuoteEmailRecipients,
        RotateTopdownViewAroundYInDegrees,
        SummaryReportSettings,
    }
}
