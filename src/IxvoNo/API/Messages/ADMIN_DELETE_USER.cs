/*
 * Deletes a user by id; the request body is sized for exactly one Guid, and the reply is read as a
 * single server error byte.
 */
using System;

using Enums = IxvoNo.API.Enums;
using IxvoNo.Common.Stream;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADMIN_DELETE_USER : BaseMessage<Empty>
    {
        public ADMIN_DELETE_USER(Guid userId) : base()
        {
            request = new Packet(Enums.ClientOpCode.MessageAdminDeleteUser, Packet.GUID_SIZE)
                .WriteGuid(userId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
