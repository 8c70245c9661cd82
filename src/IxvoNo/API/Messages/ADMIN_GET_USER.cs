/*
 * Asks the server for one user's full record by id and turns the reply into a UserInfo. The
 * constructor builds a request that holds only the user GUID. PacketToRX reads a leading status
 * byte and, only when it is ERROR_NONE, reads the user fields in a fixed order from the same
 * packet.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class ADMIN_GET_USER : BaseMessage<UserInfo>
    {
        public ADMIN_GET_USER(Guid userId)
        {
            request = new Packet(ClientOpCode.ADMIN_GET_USER, Packet.GUID_SIZE).WriteGuid(userId);
        }

        protected override void PacketToRX(Packet packet, out UserInfo response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // Reads must follow the wire order exactly. Note that teamId arrives last on the
                // wire but is passed second to the UserInfo constructor, so reordering these reads
                // would mix up the fields.
                var userId = packet.ReadGuid();
                var eMail = packet.ReadText();
                var password = packet.ReadText();
                var language = (Language)packet.ReadByte();
                var isLocked = packet.ReadBoolean();
                var accessLevel = (AccessLevel)packet.ReadByte();
                var useTeamDefault = packet.ReadBoolean();
                var logoId = packet.ReadGuid();
                var teamId = packet.ReadGuid();

                response = new UserInfo(
                    userId,
                    teamId,
                    eMail,
                    password,
                    accessLevel,
                    language,
                    logoId,
                    isLocked,
                    useTeamDefault);
            }
            else
                response = default;
        }
    }
}
