namespace IxvoNo.DTS.Enums
{
    public enum DocumentAvailability : byte
    {
        /// <summary>
        /// Unknown is 0, so a default value is Unknown.
        /// </summary>
        Unknown,

        AvailableOnlineOnly,
        AvailableOffline,
        HasPendingChanges,

        // the spellings that the documents module uses for the same states
        Invalid = Unknown,
        NeedToDownload = AvailableOnlineOnly,
        Ready = AvailableOffline,
        Submitting = HasPendingChanges,

        // the document helper's spellings: a document under moderation is one with changes being submitted, a public one is ready
        Moderation = HasPendingChanges,
        Public = AvailableOffline,
    }
}
