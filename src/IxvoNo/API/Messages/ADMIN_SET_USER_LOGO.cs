/*
 * Assigns a logo to a user by sending both ids; only the reply's status byte is read.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_SET_USER_LOGO : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_LOGO(Guid userId, Guid logoId)
        {
            // The size 32 holds two 16-byte GUIDs, written user first, then logo.
            request = new Packet(ClientOpCode.ADMIN_SET_USER_LOGO, 32)
                .WriteGuid(userId)
                .WriteGuid(logoId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
