/*
 * Wraps a cache packet as a byte stream laid out as a CacheHeader, then a four-byte content
 * length, then the content. The write-side constructor sizes the stream for content plus header
 * and always counts as valid. The read-side constructor parses the header and length from the
 * given bytes and checks them against the current database header.
 */
using System;
using IxvoNo.Common.Stream;

namespace IxvoNo.Data {
    public class CacheRawData : RawStream {
        
        public const byte PacketHeaderSize = 23;

        public CacheHeader Header { get; private set; }

        public bool IsValid { get; private set; }

        public CacheRawData(int contentLength, CacheHeader cacheHeader) : base(contentLength + PacketHeaderSize) {
            Header = cacheHeader;
            IsValid = true;
        }

        public CacheRawData(CacheHeader currentDatabaseHeader, byte[] data) : base(data.Length, data) {
            // Shorter input cannot hold a header, so Header stays default and the packet is
            // invalid.
            if(data.Length < PacketHeaderSize){
                IsValid = false;
                return;
            }
            // packet header: [cache_header, content_size]
            Header = Read<CacheHeader>();
            uint contentLength = ReadUInt32();
            // Example: a 123-byte array that states a content length of 100 passes the size check,
            // because 100 + 23 = 123.
            IsValid = currentDatabaseHeader.ClientVersion == Header.ClientVersion &&
                      currentDatabaseHeader.DatabaseID == Header.DatabaseID &&
                      contentLength + PacketHeaderSize == data.Length;
        }

        public override byte[] GetRawContent() {
            if (!IsValid) {
                return null;
            }

            byte[] rawContent = base.GetRawContent();
            // Builds a new stream sized for the content plus the header size, then writes Header
            // followed by the base content bytes.
            return new RawStream(rawContent.Length + PacketHeaderSize)
                .Write(Header)
                .WriteBytes(rawContent)
                .GetRawContent();
        }

        public override string ToString() {
            if (!IsValid) {
                return string.Format("Cache raw data is invalid");
            }

            // Invalid packets return early above, because GetRawContent would give null here. The
            // hex dump is capped at the first 512 bytes.
            byte[] rawContent = GetRawContent();
            return string.Format("Cache raw data: Version {0}, content length {1}, data [{2}{3}",
                Header.ClientVersion,
                rawContent.Length - PacketHeaderSize,
                BitConverter.ToString(rawContent, 0, rawContent.Length > 512 ? 512 : rawContent.Length),
                rawContent.Length > 512 ? "...] (only " + 512 + " first bytes are shown)" : "]");
        }
    }
}
