/*
 * One placed product: its own id, the id of its base product, its position, rotation, group number
 * and option key-value pairs.
 */
using System;
using IxvoNo.Common.Serialization;
using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>One product placed in a document revision.</summary>
    [Serializable]
    public class ProductData
    {
        public GuidSerializable id;
        public GuidSerializable baseProductId;
        public Vector3 position;
        public float rotation;
        public int groupId;
        public KeyValuePairs options;
    }
}
