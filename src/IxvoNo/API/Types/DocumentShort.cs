using System;

using IxvoNo.DTS;
using Document = IxvoNo.DTS.ClientInfo.Document;

using IxvoNo.Common;
using IxvoNo.Common.Stream;
using IxvoNo.Common.Serialization;

namespace IxvoNo.API.Types
{
    public struct DocumentShort : IStreamable
    {
        public Guid id;
        public uint createdDate;
        public uint lastModifiedDate;
        public string name;
        public bool hasMyRevisions;

        /// <summary>
        /// The order is id, created date, modified date, name, flag, the same as in WriteToStream.
        /// </summary>
        public void ReadFromStream(IxvoNo.Common.Stream.RawStream stream)
        {
            id = stream.ReadGuid();
            createdDate = stream.ReadUInt32();
            lastModifiedDate = stream.ReadUInt32();
            name = stream.ReadText();
            hasMyRevisions = stream.ReadBoolean();
        }

        public void WriteToStream(IxvoNo.Common.Stream.RawStream stream)
        {
            stream.WriteGuid(id);
            stream.WriteUInt32 (createdDate);
            stream.WriteUInt32(lastModifiedDate);
            stream.WriteText(name);
            stream.WriteBoolean(hasMyRevisions);
        }

        public Document ToDocument()
        {
            return new Document
            {
                id = id,
                createdDate = createdDate,
                lastModifiedDate = lastModifiedDate,
                name = name,
                hasMyRevisions = hasMyRevisions
            };
        }
    }
}
