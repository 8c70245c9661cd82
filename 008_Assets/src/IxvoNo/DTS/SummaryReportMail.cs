using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.DTS
{
    public struct SummaryReportMail
    {
        public struct PartInfo
        {
            public Guid productId;
            public Guid? productOptionId;
            public string productOptionValue;
            public ushort quantity;
            public Texture2D icon;
        }

        public string sender;
        public string recipients;
        public string subject;
        public string bodyText;
        public bool showTitlePage;
        public bool showImagesPage;
        public bool showPricesPage;
        public string documentName;
        public Texture2D teamLogo;
        public string pricesFormat;
        public string weightsFormat;
        public bool useImperialSizes;
        public FileWrapper[] imageFiles;
        public PartInfo[] parts;
        public object localization;
        public bool useExternalRenderer;
        public ExternalRendererData externalRendererData;
        public bool saveScreenshotCopyToAppFolder;
        public Guid teamId;
    }
}
