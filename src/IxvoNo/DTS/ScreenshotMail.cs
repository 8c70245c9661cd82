using IxvoNo.Common;

namespace IxvoNo.DTS
{
    public struct ScreenshotMail
    {
        public string sender;
        public string subject;
        public string bodyText;
        public string documentName; // not sent with the screenshot: the report made from it takes it as its document name
        public FileWrapper imageFile;
        public bool saveScreenshotCopyToAppFolder;
        public bool useExternalRenderer;
        public ExternalRendererData externalRendererData;
    }
}
