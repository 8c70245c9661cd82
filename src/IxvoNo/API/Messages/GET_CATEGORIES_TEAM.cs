/*
 * Fetches the categories of one team. It sends the team GUID, and on success wraps the returned
 * Category array in a CategoriesList tagged TEAM. The list is stamped with the id that was
 * requested, since the reply holds no team id.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.CONNECTED)]
    [AllowInState(ConnectionState.LOGGED)]
    public class GET_CATEGORIES_TEAM : BaseMessage<CategoriesList>
    {
        /// <summary>
        /// The id is kept from construction, because PacketToRX must set teamId on the result and
        /// the reply payload does not include it.
        /// </summary>
        private readonly Guid teamId;
        
        public GET_CATEGORIES_TEAM(Guid teamId)
        {
            this.teamId = teamId;
            
            request = new Packet(ClientOpCode.GET_CATEGORIES_TEAM, Packet.GUID_SIZE)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out CategoriesList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // Each wire Category is converted with ToCategoryInfo in array order, and the list
                // gets origin TEAM and the stored teamId.
                var answer = packet.ReadArray<Category>();
                response = new CategoriesList
                {
                    origin = CategoriesList.Origin.TEAM,
                    teamId = teamId,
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
