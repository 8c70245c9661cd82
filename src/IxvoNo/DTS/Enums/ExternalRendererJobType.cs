namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// A default value is 0, which is none of these members.
    /// </summary>
    public enum ExternalRendererJobType : byte
    {
        Image = 20,
        Video360 = 30,

        // the spellings that the camera controller uses for the same jobs
        RenderToPng = Image,
        RenderToVideo = Video360,

        // the legacy part's and the switcher's spellings: a picture job and a video job
        CameraView = Image,
        ScreenshotRevision = Image,
        FormatForPreviewRenderTexture = Image,
        Rkit = Image,
        RecordVideo = Video360,
        VideoRecordRevision = Video360,
        DaWebCat = Video360,

        // a report picture taken in the app, that no external renderer makes
        Screenshot3D = 10,
    }
}
