/*
 * Everything a summary report mail is made from: the sender and recipients, the texts, which pages
 * to show, the number formats, the images, the team logo, the parts with their quantities and
 * icons, and the report's labels. It also carries whether an external renderer is used, with its
 * data.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.DTS
{
    public struct SummaryReportMail
    {
        /// <summary>
        /// One line of the report's parts list: a product, an optional chosen option with its
        /// value, how many there are, and an icon.
        /// </summary>
        public struct PartInfo
        {
            public Guid productId;
            /// <summary>
            /// Null when no option was chosen for the part.
            /// </summary>
            public Guid? productOptionId;
            public string productOptionValue;
            /// <summary>
            /// Being a ushort, a single line can count from 0 to 65535.
            /// </summary>
            public ushort quantity;
            public Texture2D icon;
        }

        /// <summary>The report's own labels, in the user's language; sent as JSON in <see cref="localization"/>.</summary>
        [Serializable]
        public struct Localization
        {
            public string YourExhibitionDesignTranslation;
            public string ItemTranslation;
            public string CodeTranslation;
            public string WeightTranslation;
            public string QuantityTranslation;
            public string CostTranslation;
            public string TotalTranslation;

            /// <summary>The English labels, for those that no translation replaces.</summary>
            public static Localization Default => new Localization
            {
                YourExhibitionDesignTranslation = "Your exhibition design",
                ItemTranslation = "Item",
                CodeTranslation = "Code",
                WeightTranslation = "Weight",
                QuantityTranslation = "Quantity",
                CostTranslation = "Cost",
                TotalTranslation = "Total"
            };
        }

        public string sender;
        public string recipients;
        public string subject;
        public string bodyText;
        /// <summary>
        /// Each of these three flags switches one page of the report on or off.
        /// </summary>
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
        /// <summary>
        /// Typed object, so the compiler does not check that a Localization is what gets stored
        /// here.
        /// </summary>
        public object localization;
        public bool useExternalRenderer;
        public ExternalRendererData externalRendererData;
        public bool saveScreenshotCopyToAppFolder;
        public Guid teamId;
    }
}
