/*
 * Pairs a render job's id with the data describing what to render.
 */
using System;

namespace IxvoNo.DTS
{
    public struct ExternalRendererJobRequest
    {
        public Guid jobId;
        public ExternalRendererData externalRendererData;
    }
}
