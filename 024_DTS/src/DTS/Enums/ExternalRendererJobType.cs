namespace IxvoNo.DTS.Enums
{
    public enum ExternalRendererJobType : byte
    {
        Image = 20,
        Video360 = 30
    }
}
