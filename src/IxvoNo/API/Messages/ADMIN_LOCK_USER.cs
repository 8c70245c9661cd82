/*
 * Sends a lock or unlock flag for one user, and reads nothing from the reply but its status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_LOCK_USER : BaseMessage<Empty>
    {
        public ADMIN_LOCK_USER(Guid userId, bool isLocked)
        {
            // The size 17 is 16 for the GUID plus 1 for the boolean that follows it.
            request = new Packet(ClientOpCode.ADMIN_LOCK_USER, 17)
                .WriteGuid(userId)
                .WriteBoolean(isLocked);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
