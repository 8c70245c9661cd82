/*
 * Sends an edited product to the server; only the status byte of the reply is read.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class EDIT_PRODUCT : BaseMessage<Empty>
    {
        public EDIT_PRODUCT(ProductsList.ProductInfo productInfo)
        {
            // The info object is converted to the Product wire type, which is what Write
            // serialises.
            var converted = new Product(productInfo);

            // The result of Write is cast back to Packet with as, so it can be stored in request.
            request = new Packet(ClientOpCode.EDIT_PRODUCT, 100)
                .Write(converted) as Packet;
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
