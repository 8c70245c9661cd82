/*
 * Fetches the list of users for an admin view. The request has no payload, and a successful reply
 * is an array of short user records, each converted to its info form.
 */
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_GET_USERS : BaseMessage<UsersList>
    {
        public ADMIN_GET_USERS()
        {
            request = new Packet(ClientOpCode.ADMIN_GET_USERS);
        }

        protected override void PacketToRX(Packet packet, out UsersList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // The array is wrapped in a List so that ConvertAll can map each UserShort through
                // ToUserShortInfo; an empty array gives an empty list.
                var answer = packet.ReadArray<UserShort>();
                response = new UsersList
                {
                    users = 
                        new List<UserShort>(answer)
                            .ConvertAll(x=>x.ToUserShortInfo())
                };
            }
            else
                response = default;
        }
    }
}
