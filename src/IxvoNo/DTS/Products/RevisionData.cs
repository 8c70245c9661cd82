using System;
using IxvoNo.Common.Serialization;
using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>The content of a document revision: its scene settings and the products placed in it.</summary>
    [Serializable]
    public partial class RevisionData
    {
        public bool hasParentRevision;
        public GuidSerializable parentRevisionId;
        /// <summary>
        /// The save time, the preview and the parent fields are not counted as unsaved changes.
        /// </summary>
        public long saveTimeStampUTC;
        public string name;
        public string description;
        public GuidSerializable measurementUnitId;
        public Vector3 dimensions;
        public bool floorEnabled;
        public float skyboxBrightness;
        public GuidSerializable previewImageId;
        /// <summary>
        /// The floor fields are compared as exact text.
        /// </summary>
        public string floorArtboardInfo;
        public string floorMaterial;
        public ProductData[] products;
    }
}
