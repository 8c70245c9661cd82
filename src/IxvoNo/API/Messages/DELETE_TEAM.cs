/*
 * Deletes a team by id; the promise outcome depends only on the reply's status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_TEAM : BaseMessage<Empty>
    {
        public DELETE_TEAM(Guid teamId)
        {
            // The payload is the team GUID alone, sized by Packet.GUID_SIZE.
            request = new Packet(ClientOpCode.DELETE_TEAM, Packet.GUID_SIZE)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
