/*
 * Logs in again with an e-mail, an existing token and spyEMail, marked for the CONNECTED state.
 * The reply carries only the two ids, so the token sent is kept and copied into the result.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.CONNECTED)]
    public class ADMIN_SPY_RELOGIN : BaseMessage<LoginResult>
    {
        /// <summary>
        /// Holds the token from the request, because a successful reply does not carry one.
        /// </summary>
        private readonly string token;
        
        public ADMIN_SPY_RELOGIN(string eMail, string token, string spyEMail)
        {
            request = new Packet(ClientOpCode.ADMIN_SPY_RELOGIN, 100)
                .WriteText(eMail)
                .WriteText(token)
                .WriteText(spyEMail);
            
            this.token = token;
        }

        protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                // The result gets the same token the caller passed in, not one read from the
                // packet.
                response.token = token;
            }
            else
                response = default;
        }
    }
}
