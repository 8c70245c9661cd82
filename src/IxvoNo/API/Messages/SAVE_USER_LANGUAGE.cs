using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;

	/// <summary>
	/// Saves user language preference
	/// Request: user id, language (enum Language)
	/// Response: none
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	public class SAVE_USER_LANGUAGE : BaseMessage<ResponseT>
	{
		public SAVE_USER_LANGUAGE(Guid userId, Language language)
		{
			// 17 = a 16-byte guid + 1 language byte. The cast to byte means Language values must
			// fit in 0 to 255.
			request = new Packet(ClientOpCode.OPCODE_SAVE_USER_LANGUAGE, 17)
				.WriteGuid(userId)
				.WriteByte((byte) language);
		}
		
		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
