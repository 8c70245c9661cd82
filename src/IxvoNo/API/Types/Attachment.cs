/*
 * Streams a named file body, written as the name text followed by the body bytes, with the reader
 * taking them back in the same order.
 */
using IxvoNo.Common;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Types
{
    public struct Attachment : IStreamable
    {
        public string name;
        public byte[] body;

        public Attachment(FileWrapper fileWrapper)
        {
            name = fileWrapper.FileName;
            body = fileWrapper.Body;
        }

        public void ReadFromStream(RawStream stream)
        {
            name = stream.ReadText();
            body = stream.ReadBytes();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteText(name);
            stream.WriteBytes(body);
        }
    }
}
