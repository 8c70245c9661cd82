/*
 * Describes the server connection. Init receives a session id, the global and client configs and
 * an ILocalCache, and TryConnect attempts the connection. The connection state, the new-mail flag,
 * the renderer flags and deferred data are exposed as stateful events, and message exceptions are
 * raised through an event.
 */
using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    public interface IServerConnector
    {
		event Action<Exception> OnMessageException;
        /// <summary>
        /// State and the three availability flags use the UnityTools.Runtime stateful event type,
        /// whereas HasDeferredData uses the IxvoNo.Common one.
        /// </summary>
        UnityTools.Runtime.StatefulEvent.IStatefulEvent<ConnectionState> State { get; }
        IServerAPI API { get; }
        IServerAPIMonitor APIMonitor { get; }
        IStatefulEvent<bool> HasDeferredData { get; }

        UnityTools.Runtime.StatefulEvent.IStatefulEvent<bool> NewMailAvailable { get; }
        UnityTools.Runtime.StatefulEvent.IStatefulEvent<bool> ExternalRendererAvailable { get; }
        UnityTools.Runtime.StatefulEvent.IStatefulEvent<bool> NewExternalRendererJobRequestAvailable { get; }
        void Init(int sessionId, GlobalConfig globalCfg, ClientConfig clientCfg, ILocalCache localCache);
        void SetSecondsLeftToCompleteLastRenderJob(int secondsLeftToCompleteLastRenderJob);
        void TryConnect();
    }
}
