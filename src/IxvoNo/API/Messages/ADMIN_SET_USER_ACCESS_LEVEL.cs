/*
 * Changes one user's access level; the reply is checked only for its status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_SET_USER_ACCESS_LEVEL : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_ACCESS_LEVEL(Guid userId, AccessLevel accessLevel)
        {
            // The size 17 is a 16-byte GUID plus one byte for the level. Since the enum is cast to
            // byte, its values must fit in 0 to 255.
            request = new Packet(ClientOpCode.ADMIN_SET_USER_ACCESS_LEVEL, 17)
                .WriteGuid(userId)
                .WriteByte((byte)accessLevel);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
