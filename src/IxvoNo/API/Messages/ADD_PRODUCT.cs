/*
 * Sends a new product as its streamable Product form, made from ProductInfo, with the request
 * tagged for the CONNECTED_TO_GLOBAL state; the reply carries only a one-byte server error code.
 */
using Enums = IxvoNo.API.Enums;

using IxvoNo.Common.Stream;
using static IxvoNo.DTS.ProductsList;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADD_PRODUCT : BaseMessage<Empty>
    {
        public ADD_PRODUCT(ProductInfo productInfo) : base()
        {
            var product = new Product(productInfo);
            request = new Packet(Enums.ClientOpCode.MessageAddProduct, 100)
                .Write<Product>(product) as Packet;
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
