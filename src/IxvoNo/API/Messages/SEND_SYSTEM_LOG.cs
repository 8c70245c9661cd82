/*
 * Sends a SystemLogMail as one request, with each attached file wrapped as an Attachment. It is
 * allowed in the pre-login and server-selected states as well as when logged in, and the reply is
 * a single status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	/// <summary>
	/// Sends system log
	/// Request: sender, subject, body text, recipients, attachments
	/// Response: none
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	[AllowInState(ConnectionState.PreLogin)]
	[AllowInState(ConnectionState.ServerSelected)]
	public class SEND_SYSTEM_LOG : BaseMessage<ResponseT>
	{
		public SEND_SYSTEM_LOG(SystemLogMail mail)
		{
			request = new Packet(ClientOpCode.OPCODE_SEND_SYSTEM_LOG, 65536)
				.WriteText(mail.sender)
				.WriteText(mail.subject)
				.WriteText(mail.bodyText)
				.WriteText(mail.recipients)
				.WriteArray(Array.ConvertAll(mail.attachments, f => new Attachment(f))) as Packet;
		}

		/// <summary>
		/// Overridden to true, which opts this message in to deferred sending.
		/// </summary>
		public override bool AllowDeferredSending => true;

		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
