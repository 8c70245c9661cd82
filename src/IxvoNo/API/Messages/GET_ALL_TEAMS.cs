/*
 * Fetches every team as short records. The request has no payload, and on success the array read
 * from the reply becomes the teams list of a TeamsList.
 */
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class GET_ALL_TEAMS : BaseMessage<TeamsList>
    {
        public GET_ALL_TEAMS()
        {
            request = new Packet(ClientOpCode.GET_ALL_TEAMS);
        }

        protected override void PacketToRX(Packet packet, out TeamsList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // The array is copied into a List so that ConvertAll can map each TeamShort
                // through ToTeamShortInfo, keeping the order; an empty array gives an empty list.
                var answer = packet.ReadArray<TeamShort>();
                response = new TeamsList
                {
                    teams =
                        new List<TeamShort>(answer)
                            .ConvertAll(x => x.ToTeamShortInfo())
                };
            }
            else
                response = default;
        }
    }
}
