/*
 * Rebuilds a message from raw bytes stored earlier. It may only be sent when authenticated, and it
 * reads the reply as a single ServerError byte.
 */
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.API.Messages;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.ServerConnector
{
    [AllowInState(ConnectionState.Authenticated)]
    public class DeferredMessage : BaseMessage<Empty>
    {
        public DeferredMessage(byte[] messageBody)
        {
            request = new Packet(messageBody);
        }

        /// <summary>
        /// Returns false, so this replayed message reports that it cannot be deferred again.
        /// </summary>
        public override bool AllowDeferredSending { get { return false; } }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
