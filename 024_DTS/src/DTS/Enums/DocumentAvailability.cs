namespace IxvoNo.DTS.Enums
{
    public enum DocumentAvailability : byte
    {
        Unknown,

        AvailableOnlineOnly,
        AvailableOffline,
        HasPendingChanges
    }
}
