/*
 * Deletes one document by id, and reads only the status byte from the reply.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_DOCUMENT : BaseMessage<Empty>
    {
        public DELETE_DOCUMENT(Guid documentId)
        {
            // The payload is the single document GUID, so it is sized by Packet.GUID_SIZE.
            request = new Packet(ClientOpCode.DELETE_DOCUMENT, Packet.GUID_SIZE)
                .WriteGuid(documentId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
