/*
 * Removes one metadata entry, chosen by key, from a user; only the status byte of the reply is
 * read.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_USER_META_DATA : BaseMessage<Empty>
    {
        public DELETE_USER_META_DATA(Guid userId, string key)
        {
            // The user GUID precedes the key text, and 100 is the size given for both.
            request = new Packet(ClientOpCode.DELETE_USER_META_DATA, 100)
                .WriteGuid(userId)
                .WriteText(key);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
