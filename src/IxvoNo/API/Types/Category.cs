/*
 * Carries category fields between the DTS-side CategoryInfo and the network stream. The
 * constructor and ToCategoryInfo each copy the product ids element by element into a new array, so
 * the struct and the CategoryInfo never share one array. On the wire the order is id, name, order,
 * then the product id array, and ReadFromStream and WriteToStream must keep that order matched.
 */
using System;

using IxvoNo.DTS;
using static IxvoNo.DTS.CategoriesList;
using IxvoNo.DTS.Enums;

using IxvoNo.Common.Stream;
using IxvoNo.Common.Serialization;

namespace IxvoNo.API.Types
{
    /// <summary>
    /// Intermediate struct for sending Category info between DTS and API
    /// </summary>
    public struct Category : IStreamable
    {
        public Guid id;
        public string name;
        public int order;
        public Guid[] products;

        public Category(CategoryInfo origin)
        {
            id = origin.id;
            name = origin.name;
            order = origin.order;
            var length = origin.products.Length;
            products = new Guid[length];
            // Copying from back to front still keeps every index in place, so product order is
            // preserved.
            for (int i = length - 1; i >= 0; --i)
            {
                products[i] = origin.products[i];
            }
        }

        public CategoryInfo ToCategoryInfo()
        {
            var length = products.Length;
            var _products = new GuidSerializable[length];
            // Each Guid is assigned into a GuidSerializable slot, which gives CategoryInfo the
            // element type it stores.
            for (int i = length - 1; i >= 0; --i)
            {
                _products[i] = products[i];
            }
            return new CategoryInfo
            {
                id = id,
                name = name,
                order = order,
                products = _products
            };
        }

        public void ReadFromStream(RawStream stream)
        {
            id = stream.ReadGuid();
            name = stream.ReadText();
            order = stream.ReadInt32();
            products = stream.ReadGuidArray();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(id);
            stream.WriteText(name);
            stream.WriteInt32(order);
            stream.WriteGuidArray(products);
        }
    }
}
