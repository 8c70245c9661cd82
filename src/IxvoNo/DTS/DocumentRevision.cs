/*
 * Plain data record for one document revision; thumbnail id may be null.
 */
using System;

namespace IxvoNo.DTS
{
    public struct DocumentRevision
    {
        public Guid id;
        public uint timestamp;
        public string documentName;
        public Guid? thumbnailId;
    }
}
