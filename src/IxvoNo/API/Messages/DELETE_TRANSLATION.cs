/*
 * Removes one translation key from a language pack; the reply is reduced to its status byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class DELETE_TRANSLATION : BaseMessage<Empty>
    {
        public DELETE_TRANSLATION(string languagePackId, string key)
        {
            // The pack id is written first and the key second, both as text, with 100 given as the
            // size.
            request = new Packet(ClientOpCode.DELETE_TRANSLATION, 100)
                .WriteText(languagePackId)
                .WriteText(key);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
