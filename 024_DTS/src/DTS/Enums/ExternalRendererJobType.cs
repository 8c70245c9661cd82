namespace IxvoNo.DTS.Enums
{
    public enum ExternalRendererJobType : byte
    {
        Image = 20,
        Video360 = 30,

        // the spellings that the camera controller uses for the same jobs
        RenderToPng = Image,
        RenderToVideo = Video360,
    }
}
