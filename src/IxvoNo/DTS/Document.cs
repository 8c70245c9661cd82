/*
 * Plain data record tying a document id to its revisions' ids.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.DTS
{
    public struct Document
    {
        public Guid id;
        public List<Guid> revisionIds;
    }
}
