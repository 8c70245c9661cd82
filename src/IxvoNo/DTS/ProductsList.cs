/*
 * A serializable list of products, each known only by its id and name.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ProductsList
    {
        [Serializable]
        public struct ProductInfo
        {
            public GuidSerializable id;
            public string name;
        }

        public List<ProductInfo> products;
    }
}
