/*
 * Streams a file body without its name, as a single byte block; it is the nameless form of
 * Attachment.
 */
using IxvoNo.Common;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Types
{
    public struct AttachmentNoName : IStreamable
    {
        public byte[] body;

        public AttachmentNoName(FileWrapper file)
        {
            body = file.Body;
        }

        public void ReadFromStream(RawStream stream)
        {
            body = stream.ReadBytes();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteBytes(body);
        }
    }
}
