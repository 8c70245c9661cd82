/*
 * Fetches all shared settings as key/value pairs. It matches GET_ALL_SETTINGS except for the
 * opcode, and decodes the reply the same way.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// It is marked for both the CONNECTED and LOGGED states.
    /// </summary>
    [AllowInState(ConnectionState.CONNECTED)]
    [AllowInState(ConnectionState.LOGGED)]
    public class GET_ALL_SHARED_SETTINGS : BaseMessage<KeyValuePairs>
    {
        public GET_ALL_SHARED_SETTINGS()
        {
            request = new Packet(ClientOpCode.GET_ALL_SHARED_SETTINGS);
        }

        protected override void PacketToRX(Packet packet, out KeyValuePairs response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // Each KeyValuePair read from the wire is converted with ToPair and added in array
                // order to the values of KeyValuePairs.Empty.
                var answer = packet.ReadArray<KeyValuePair>();
                response = KeyValuePairs.Empty;
                foreach (var pair in answer)
                    response.values.Add(pair.ToPair());
            }
            else
                response = default;
        }
    }
}
