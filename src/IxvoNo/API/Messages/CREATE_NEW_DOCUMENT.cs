/*
 * Asks the server to create a document with a given id under a client. Only the status byte of the
 * reply is read.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class CREATE_NEW_DOCUMENT : BaseMessage<Empty>
    {
        public CREATE_NEW_DOCUMENT(Guid clientId, Guid documentId)
        {
            // The document id is written before the client id, which is the reverse of the
            // constructor's parameter order. The size 32 covers the two GUIDs.
            request = new Packet(ClientOpCode.CREATE_NEW_DOCUMENT, 32)
                .WriteGuid(documentId)
                .WriteGuid(clientId);
        }

        /// <summary>
        /// Opts in to deferred sending, where the base default is false.
        /// </summary>
        public override bool AllowDeferredSending => true;

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
