namespace IxvoNo.DTS.Enums
{
    public enum ConnectionState : byte
    {
        Offline = 10,
        Connecting = 20,
        Initializing = 30,
        Guest = 40,
        Online = 50,
    }
}
