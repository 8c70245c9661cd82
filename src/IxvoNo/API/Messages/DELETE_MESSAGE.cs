/*
 * Deletes one message by id; only the reply's status byte decides the outcome.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_MESSAGE : BaseMessage<Empty>
    {
        public DELETE_MESSAGE(Guid messageId)
        {
            // The payload is only the message GUID, sized by Packet.GUID_SIZE.
            request = new Packet(ClientOpCode.DELETE_MESSAGE, Packet.GUID_SIZE)
                .WriteGuid(messageId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
