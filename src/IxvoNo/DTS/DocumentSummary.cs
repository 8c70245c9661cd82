/*
 * Plain data record summarizing a document, with created and modified stamps as unsigned integers.
 */
using System;

namespace IxvoNo.DTS
{
    public struct DocumentSummary
    {
        public Guid id;
        public uint createdDate;
        public uint lastModifiedDate;
        public string name;
        public bool hasMyRevisions;
    }
}
