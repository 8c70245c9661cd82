/*
 * Asks the server for a render job. The request has no payload. A successful reply gives a job id
 * and a JSON text, which is parsed with Unity's JsonUtility into renderer data.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED)]
    public class EXTERNAL_RENDERER_JOB_REQUEST : BaseMessage<ExternalRendererJobRequest>
    {
        public EXTERNAL_RENDERER_JOB_REQUEST()
        {
            request = new Packet(ClientOpCode.EXTERNAL_RENDERER_JOB_REQUEST);
        }

        protected override void PacketToRX(
            Packet packet,
            out ExternalRendererJobRequest response,
            out ServerError error)
        {
            error = (ServerError)packet.ReadByte();

            if (error == ServerError.ERROR_NONE)
            {
                // The job id is read before the JSON, so it is set even when the JSON cannot be
                // parsed.
                response.jobId = packet.ReadGuid();
                
                var json = packet.ReadText();
                // A parse failure is caught here instead of reaching ClaimResponse, so error stays
                // ERROR_NONE. The promise then resolves with the job id and default data, and the
                // raw text goes into the logged exception.
                try
                {
                    response.externalRendererData = JsonUtility.FromJson<ExternalRendererData>(json);
                }
                catch (Exception ex)
                {
                    response.externalRendererData = default;
                    Debug.LogException(new Exception($"cannot read [{json}] as json", ex));
                }
                
            }
            else
                response = default;
        }
    }
}
