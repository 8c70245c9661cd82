/*
 * Asks the server to put a client into a team. The request holds two Guids, team id first and
 * client id second, the reverse of the constructor's parameter order; the reply is one error byte.
 */
using System;
using Enums = IxvoNo.API.Enums;

using IxvoNo.Common.Stream;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADD_CLIENT_TO_TEAM : BaseMessage<Empty>
    {
        public ADD_CLIENT_TO_TEAM(Guid clientId, Guid teamId) : base()
        {
            request = new Packet(Enums.ClientOpCode.MessageAddClientToTeam, 32)
                .WriteGuid(teamId)
                .WriteGuid(clientId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
