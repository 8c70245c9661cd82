namespace IxvoNo.DTS.Enums
{
    public enum DocumentAvailability : byte
    {
        Unknown,

        AvailableOnlineOnly,
        AvailableOffline,
        HasPendingChanges,

        // the spellings that the documents module uses for the same states
        Invalid = Unknown,
        NeedToDownload = AvailableOnlineOnly,
        Ready = AvailableOffline,
        Submitting = HasPendingChanges,
    }
}
