/*
 * Sets a user's password by sending the user id and the new text; only the reply's status byte
 * matters.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_SET_USER_PASSWORD : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_PASSWORD(Guid userId, string password)
        {
            // The GUID comes before the text, and 100 is the size given for the two together.
            request = new Packet(ClientOpCode.ADMIN_SET_USER_PASSWORD, 100)
                .WriteGuid(userId)
                .WriteText(password);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
