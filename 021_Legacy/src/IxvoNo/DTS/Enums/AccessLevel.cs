namespace IxvoNo.DTS.Enums
{
    public enum AccessLevel : byte
    {
        NotSet = 0,
        Admin = 10,
    }
}
