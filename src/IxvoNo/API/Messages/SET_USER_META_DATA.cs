/*
 * Stores a key-value pair on a user. The request writes the user id, then the key, then the value;
 * it is allowed only when logged in, and the reply is one status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;

	[AllowInState(ConnectionState.LoggedIn)]
	public class SET_USER_META_DATA : BaseMessage<ResponseT>
	{
		public SET_USER_META_DATA(Guid userId, string key, string value)
		{
			request = new Packet(ClientOpCode.OPCODE_SET_USER_META_DATA, 200)
				.WriteGuid(userId)
				.WriteText(key)
				.WriteText(value);
		}

		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
        }
    }
}
