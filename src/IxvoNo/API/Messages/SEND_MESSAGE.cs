/*
 * Builds a request, allowed only when logged in, that sends a text to a list of recipient ids; the
 * reply is read as just the server's status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	/// <summary>
	/// Sends message to recipients
	/// Request: message id, recipients, text
	/// Response: none
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	public class SEND_MESSAGE : BaseMessage<ResponseT>
	{
		public SEND_MESSAGE(Guid messageId, Guid[] recipients, string text)
		{
			// The write order is the wire layout: message id first, then the recipient id array,
			// then the text.
			request = new Packet(ClientOpCode.OPCODE_SEND_MESSAGE, 1024)
				.WriteGuid(messageId)
				.WriteGuidArray(recipients)
				.WriteText(text);
		}

		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
