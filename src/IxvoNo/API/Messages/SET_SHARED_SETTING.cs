/*
 * Requests a change to one shared setting, writing the key and then the value. It is allowed only
 * when logged in, and the reply is a single status byte read as ServerError.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	/// <summary>
	/// Changes shared setting
	/// Request: key, value
	/// Response: none
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	public class SET_SHARED_SETTING : BaseMessage<ResponseT>
	{
		public SET_SHARED_SETTING(string key, string value)
		{
			request = new Packet(ClientOpCode.OPCODE_SET_SHARED_SETTING, 200)
				.WriteText(key)
				.WriteText(value);
		}

		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
