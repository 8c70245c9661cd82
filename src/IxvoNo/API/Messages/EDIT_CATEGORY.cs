/*
 * Sends an edited category to the server; the reply is checked only for its status byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class EDIT_CATEGORY : BaseMessage<Empty>
    {
        public EDIT_CATEGORY(CategoriesList.CategoryInfo categoryInfo)
        {
            // The info object is converted to the Category wire type before it is written.
            var converted = new Category(categoryInfo);

            // The result of Write is cast back with as so it fits the Packet field.
            request = new Packet(ClientOpCode.EDIT_CATEGORY, 250)
                .Write(converted) as Packet;
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
