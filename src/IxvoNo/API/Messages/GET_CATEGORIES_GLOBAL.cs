/*
 * Fetches the global categories. The request has no payload, and a successful reply is an array of
 * Category records. They are converted and wrapped in a CategoriesList tagged GLOBAL with no team
 * id.
 */
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// It is marked for both CONNECTED and LOGGED, so the message carries two state markers.
    /// </summary>
    [AllowInState(ConnectionState.CONNECTED)]
    [AllowInState(ConnectionState.LOGGED)]
    public class GET_CATEGORIES_GLOBAL : BaseMessage<CategoriesList>
    {
        public GET_CATEGORIES_GLOBAL()
        {
            request = new Packet(ClientOpCode.GET_CATEGORIES_GLOBAL);
        }

        protected override void PacketToRX(Packet packet, out CategoriesList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                var answer = packet.ReadArray<Category>();
                // Origin GLOBAL with teamId left at default tells this list apart from the team
                // lists that GET_CATEGORIES_TEAM builds.
                response = new CategoriesList
                {
                    origin = CategoriesList.Origin.GLOBAL,
                    teamId = default,
                    categories =
                        new List<Category>(answer)
                            .ConvertAll(x => x.ToCategoryInfo())
                };
            }
            else
                response = default;
        }
    }
}
