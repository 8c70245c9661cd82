/*
 * Deletes one product by id; the reply is read only for its status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_PRODUCT : BaseMessage<Empty>
    {
        public DELETE_PRODUCT(Guid productId)
        {
            // The payload is the single product GUID, sized with Packet.GUID_SIZE.
            request = new Packet(ClientOpCode.DELETE_PRODUCT, Packet.GUID_SIZE)
                .WriteGuid(productId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
