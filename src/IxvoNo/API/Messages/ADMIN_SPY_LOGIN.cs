/*
 * Logs in using an e-mail, a password and a further spyEMail, and is marked for the CONNECTED
 * state rather than LOGGED. On success the reply gives a user id, a team id and a token, which
 * form the LoginResult.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.CONNECTED)]
    public class ADMIN_SPY_LOGIN : BaseMessage<LoginResult>
    {
        public ADMIN_SPY_LOGIN(string eMail, string password, string spyEMail)
        {
            request = new Packet(ClientOpCode.ADMIN_SPY_LOGIN, 200)
                .WriteText(eMail)
                .WriteText(password)
                .WriteText(spyEMail);
        }

        protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // The out struct is filled field by field, which C# accepts only because every
                // field of LoginResult is definitely assigned before the method returns.
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                response.token = packet.ReadText();
            }
            else
                response = default;
        }
    }
}
