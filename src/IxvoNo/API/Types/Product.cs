/*
 * Carries a product's id and name between ProductInfo and the network stream. It is written as a
 * Guid followed by text and read back in that same order, and ToProductInfo copies the two fields
 * unchanged.
 */
using System;

using IxvoNo.DTS;
using static IxvoNo.DTS.ProductsList;

using IxvoNo.Common;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Types
{
    public struct Product : IStreamable
    {
        public Guid id;
        public string name;

        public Product(ProductInfo origin)
        {
            id = origin.id;
            name = origin.name;
        }

        public ProductInfo ToProductInfo()
        {
            return new ProductInfo
            {
                id = id,
                name = name
            };
        }

        public void ReadFromStream(IxvoNo.Common.Stream.RawStream stream)
        {
            id = stream.ReadGuid();
            name = stream.ReadText();
        }

        public void WriteToStream(IxvoNo.Common.Stream.RawStream stream)
        {
            stream.WriteGuid(id);
            stream.WriteText(name);
        }
    }
}
