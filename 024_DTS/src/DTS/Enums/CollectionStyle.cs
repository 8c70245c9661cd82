namespace IxvoNo.DTS.Enums
{
    public enum CollectionStyle : byte
	{
        Grid = 10,
        List = 20
	}
}
