namespace IxvoNo.DTS.Localization
{
    public enum Language : byte
    {
        Undefined = 0,
        Any = 1,
    }
}
