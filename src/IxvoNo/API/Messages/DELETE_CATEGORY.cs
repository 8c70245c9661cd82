/*
 * Deletes one category by id; the result is only the reply's status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_CATEGORY : BaseMessage<Empty>
    {
        public DELETE_CATEGORY(Guid categoryId)
        {
            // The payload is just the category GUID, sized by Packet.GUID_SIZE.
            request = new Packet(ClientOpCode.DELETE_CATEGORY, Packet.GUID_SIZE)
                .WriteGuid(categoryId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
