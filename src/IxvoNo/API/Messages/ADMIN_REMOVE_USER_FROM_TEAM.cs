/*
 * Asks the server to take a user out of a team; the reply is reduced to its status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_REMOVE_USER_FROM_TEAM : BaseMessage<Empty>
    {
        public ADMIN_REMOVE_USER_FROM_TEAM(Guid userId, Guid teamId)
        {
            // The size 32 is two 16-byte GUIDs, and the order on the wire is user first, then
            // team.
            request = new Packet(ClientOpCode.ADMIN_REMOVE_USER_FROM_TEAM, 32)
                .WriteGuid(userId)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
