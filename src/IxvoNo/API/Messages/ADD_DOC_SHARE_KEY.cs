/*
 * Registers a share key for a document. The request carries the document id followed by the share
 * key, with room for two 16-byte Guids; the reply is read as a single server error byte.
 */
using System;
using Enums = IxvoNo.API.Enums;

using IxvoNo.Common.Stream;
using static IxvoNo.DTS.ClientInfo;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADD_DOC_SHARE_KEY : BaseMessage<Empty>
    {
        public ADD_DOC_SHARE_KEY(Guid documentId, Guid shareKey) : base()
        {
            request = new Packet(Enums.ClientOpCode.MessageAddDocShareKey, 32)
                .WriteGuid(documentId)
                .WriteGuid(shareKey);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
