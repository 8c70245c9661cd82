/*
 * Removes one setting by its text key; only the status byte of the reply is read.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_SETTING : BaseMessage<Empty>
    {
        public DELETE_SETTING(string key)
        {
            // The key is the only field, with 100 given as the packet size.
            request = new Packet(ClientOpCode.DELETE_SETTING, 100)
                .WriteText(key);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
