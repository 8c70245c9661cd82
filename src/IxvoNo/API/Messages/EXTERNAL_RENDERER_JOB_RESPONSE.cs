/*
 * Returns a finished render job's result, either a file name and its bytes or empty values when
 * there is no file. Only the reply's status byte is read.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class EXTERNAL_RENDERER_JOB_RESPONSE : BaseMessage<Empty>
    {
        public EXTERNAL_RENDERER_JOB_RESPONSE(Guid jobId, bool fileExists, Image image)
        {
            // The size is 16777216 bytes, which is 16 × 1024 × 1024. When fileExists is false,
            // image is never dereferenced, and an empty name and empty bytes are still written, so
            // the field layout stays the same.
            request = new Packet(ClientOpCode.EXTERNAL_RENDERER_JOB_RESPONSE, 16777216)
                .WriteGuid(jobId)
                .WriteBoolean(fileExists)
                .WriteText(fileExists ? image.ImageFile.FileName : string.Empty)
                .WriteBytes(fileExists ? image.ImageFile.Body : Array.Empty<byte>());
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
