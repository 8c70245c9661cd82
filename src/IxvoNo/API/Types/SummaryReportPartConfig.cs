/*
 * Puts summary report part settings on the wire. SummaryReportPartConfig wraps a PartConfig and
 * streams its fields in one fixed order, with price and weight as nullable singles.
 * SummaryReportPartInfo adds a quantity and an optional icon and writes the nested config first.
 * Readers must take every field in exactly the order writers put it.
 */
using System;

using IxvoNo.DTS;
using static IxvoNo.DTS.SummaryReportPartsList;

using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Stream;

using UnityEngine;

namespace IxvoNo.API.Types
{
    public struct SummaryReportPartConfig : IStreamable
    {
        /// <summary>
        /// Kept private: ReadFromStream fills this copy's fields, and GetAsPartConfig hands it
        /// back.
        /// </summary>
        private PartConfig partConfig;

        public SummaryReportPartConfig(PartConfig partConfig)
        {
            this.partConfig = partConfig;
        }

        public PartConfig GetAsPartConfig()
        {
            return partConfig;
        }

        public void ReadFromStream(RawStream stream)
        {
            // The field order here mirrors WriteToStream one to one, so a new field has to be
            // added at the same place in both methods.
            partConfig.productId = stream.ReadGuid();
            partConfig.isProductOptionConfig = stream.ReadBoolean();
            partConfig.productOptionId = stream.ReadGuid();
            partConfig.productOptionValue = stream.ReadText();
            partConfig.categoryName = stream.ReadText();
            partConfig.manufacturerPartId = stream.ReadText();
            partConfig.name = stream.ReadText();
            partConfig.sizeMetric = stream.ReadText();
            partConfig.sizeImperial = stream.ReadText();
            partConfig.showInReport = stream.ReadBoolean();
            partConfig.price = stream.ReadSingleNullable();
            partConfig.weight = stream.ReadSingleNullable();
            partConfig.additionalNotes = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(partConfig.productId);
            stream.WriteBoolean(partConfig.isProductOptionConfig);
            stream.WriteGuid(partConfig.productOptionId);
            stream.WriteText(partConfig.productOptionValue);
            stream.WriteText(partConfig.categoryName);
            stream.WriteText(partConfig.manufacturerPartId);
            stream.WriteText(partConfig.name);
            stream.WriteText(partConfig.sizeMetric);
            stream.WriteText(partConfig.sizeImperial);
            stream.WriteBoolean(partConfig.showInReport);
            // The nullable writes keep a missing price or weight apart from a value of zero.
            stream.WriteSingleNullable(partConfig.price);
            stream.WriteSingleNullable(partConfig.weight);
            stream.WriteText(partConfig.additionalNotes);
        }
    }

    public struct SummaryReportPartInfo : IStreamable
    {
        public SummaryReportPartConfig partConfig;
        public UInt16 quantity;
        public bool hasIconImage;
        public byte[] iconImageBody;

        /// <summary>
        /// A null icon gives hasIconImage false and an empty array rather than null, so
        /// WriteToStream always has a byte block to write.
        /// </summary>
        public SummaryReportPartInfo(PartConfig partConfig, UInt16 quantity, Texture2D icon)
        {
            this.partConfig = new SummaryReportPartConfig(partConfig);
            this.quantity = quantity;
            if(icon == null)
            {
                this.hasIconImage = false;
                this.iconImageBody = Array.Empty<byte>();
            }
            else
            {
                this.hasIconImage = true;
                this.iconImageBody = icon.ToBytesPNG();
            }
        }

        public void ReadFromStream(IxvoNo.Common.Stream.RawStream stream)
        {
            // The nested config is read first, the same place WriteToStream puts it, and then the
            // quantity as an unsigned 16-bit value.
            partConfig = stream.Read<SummaryReportPartConfig>();
            quantity = stream.ReadUInt16();
            hasIconImage = stream.ReadBoolean();
            // The body is read whatever hasIconImage says, because writing always emits it, even
            // when it is empty.
            iconImageBody = stream.ReadBytes();
        }

        public void WriteToStream(IxvoNo.Common.Stream.RawStream stream)
        {
            stream.Write<SummaryReportPartConfig>(partConfig);
            stream.WriteUInt16(quantity);
            stream.WriteBoolean(hasIconImage);
            stream.WriteBytes(iconImageBody);
        }
    }
}
