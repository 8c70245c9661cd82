/*
 * Edits a user through an admin request. Fields go out in the order id, display name, e-mail,
 * avatar id, a password-changed flag, then the new password, which is written whether or not the
 * flag is set.
 */
using Enums = IxvoNo.API.Enums;
using IxvoNo.Common.Stream;
using IxvoNo.API.Types;

using IxvoNo.DTS;

namespace IxvoNo.API.Messages
{
    [AllowInState(IxvoNo.DTS.Enums.ConnectionState.CONNECTED_TO_GLOBAL)]
    public class ADMIN_EDIT_USER : BaseMessage<Empty>
    {
        public ADMIN_EDIT_USER(UserEditingKit user) : base()
        {
            request = new Packet(Enums.ClientOpCode.MessageAdminEditUser, 200)
                .WriteGuid(user.id)
                .WriteText(user.displayName)
                .WriteText(user.eMail)
                .WriteGuid(user.avatarId)
                .WriteBoolean(user.passwordChanged)
                .WriteText(user.newPassword);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
