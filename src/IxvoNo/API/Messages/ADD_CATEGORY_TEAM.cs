/*
 * Adds a category to a team, with the request tagged for the CONNECTED_TO_GLOBAL state. The team
 * id is written before the Category's stream form, and the reply is read as a single server error
 * byte.
 */
using System;
using Enums = IxvoNo.API.Enums;

using IxvoNo.Common.Stream;
using static IxvoNo.DTS.CategoriesList;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADD_CATEGORY_TEAM : BaseMessage<Empty>
    {
        public ADD_CATEGORY_TEAM(Guid teamId, CategoryInfo categoryInfo) : base()
        {
            var category = new Category(categoryInfo);
            request = new Packet(Enums.ClientOpCode.MessageAddCategoryTeam, 250)
                .WriteGuid(teamId)
                .Write<Category>(category) as Packet;
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
