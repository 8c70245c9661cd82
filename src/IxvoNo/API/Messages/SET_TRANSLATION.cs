using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	/// <summary>
	/// Sets translation in a language pack
	/// Request: language pack id, tag, value
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	public class SET_TRANSLATION : BaseMessage<ResponseT>
	{
		public SET_TRANSLATION(string languagePackId, string key, string value)
		{
			// The pack id is text, matching GET_TRANSLATIONS, followed by the key and its value.
			request = new Packet(ClientOpCode.OPCODE_SET_TRANSLATION, 200)
				.WriteText(languagePackId)
				.WriteText(key)
				.WriteText(value);
		}
		
		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
