/*
 * Pairs a revision id and an author id with the revision's RevisionData and a default-revision
 * flag. It converts implicitly to the smaller DocumentRevision.
 */
using System;
using IxvoNo.Common.Serialization;

using IxvoNo.DTS.Products;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct DocumentRevisionInfo
    {
        public GuidSerializable id;
        public GuidSerializable authorId;
        public RevisionData data;
        public bool isDefaultRevision;

        public DocumentRevisionInfo(GuidSerializable id, GuidSerializable authorId, RevisionData data, bool isDefaultRevision)
        {
            this.id = id;
            this.authorId = authorId;
            this.data = data;
            this.isDefaultRevision = isDefaultRevision;
        }


        /// <summary>
        /// Takes the timestamp, name and preview image id from data. saveTimeStampUTC is cast to
        /// uint, so it must lie in uint's range to keep its value. The author id and the default
        /// flag are dropped.
        /// </summary>
        public static implicit operator DocumentRevision(DocumentRevisionInfo source)
        {
            DocumentRevision result;

            result.id = source.id;
            result.timestamp = (uint)source.data.saveTimeStampUTC;
            result.documentName = source.data.name;
            result.thumbnailId = source.data.previewImageId;

            return result;
        }
    }
}
