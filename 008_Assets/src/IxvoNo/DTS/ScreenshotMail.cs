using IxvoNo.Common;

namespace IxvoNo.DTS
{
    public struct ScreenshotMail
    {
        public string sender;
        public string subject;
        public string bodyText;
        public FileWrapper imageFile;
        public bool saveScreenshotCopyToAppFolder;
        public bool useExternalRenderer;
        public ExternalRendererData externalRendererData;
    }
}
