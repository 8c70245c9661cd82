/*
 * A serializable list of product categories, each with its id, name, order and product ids, marked
 * as global or as belonging to the team in teamId.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct CategoriesList
    {
        public enum Origin : byte
        {
            GLOBAL,
            TEAM
        }

        [Serializable]
        public struct CategoryInfo
        {
            public GuidSerializable id;
            public string name;
            public int order;
            public GuidSerializable[] products;
        }

        public Origin origin;
        public GuidSerializable teamId;
        public List<CategoryInfo> categories;
    }
}
