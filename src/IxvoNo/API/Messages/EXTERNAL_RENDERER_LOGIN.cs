/*
 * Logs a renderer in by its id, and is marked for the CONNECTED state; only the status byte of the
 * reply is read.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.CONNECTED)]
    public class EXTERNAL_RENDERER_LOGIN : BaseMessage<Empty>
    {
        public EXTERNAL_RENDERER_LOGIN(string rendererId)
        {
            // The renderer id is the only field, with 100 given as the packet size.
            request = new Packet(ClientOpCode.EXTERNAL_RENDERER_LOGIN, 100)
                .WriteText(rendererId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
