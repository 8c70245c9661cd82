/*
 * Creates a user through an admin request. Fields go out in a fixed order: id, display name,
 * e-mail, password, language as one byte, avatar id, then team id. The reply is read as one server
 * error byte.
 */
using Enums = IxvoNo.API.Enums;
using IxvoNo.Common.Stream;
using IxvoNo.DTS;
using IxvoNo.API.Types;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADMIN_ADD_USER : BaseMessage<Empty>
    {
        public ADMIN_ADD_USER(UserCreationKit user) : base()
        {
            request = new Packet(Enums.ClientOpCode.MessageAdminAddUser, 200)
                .WriteGuid(user.id)
                .WriteText(user.displayName)
                .WriteText(user.eMail)
                .WriteText(user.password)
                .WriteByte((byte)user.language)
                .WriteGuid(user.avatarId)
                .WriteGuid(user.teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
