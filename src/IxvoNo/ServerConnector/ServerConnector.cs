/*
 * Keeps a TCP session with the game server for a Unity object. Init creates a Relay for the socket
 * and a DeferredSender for queued messages, then starts a connection that moves the state from
 * ConnectionInitiated to TcpConnected to DatabaseSelected; login and logout then switch between
 * DatabaseSelected and New. Send either queues a message for deferred sending, fails it while
 * disconnected, or waits until the state allows it before calling SendNow. SendNow pairs each
 * request with a pending Deferred in a FIFO queue, and each received packet resolves the oldest
 * one, so replies are matched to requests only by order. Relay errors and failed connection steps
 * run Disconnect, which rejects everything pending and sets when Update tries again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using IxvoNo.API;
using IxvoNo.API.Messages;
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Threads;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.ServerConnector
{
    public class ServerConnector : MonoBehaviour, IServerConnector
    {
        /// <summary>
        /// Starts with an empty handler so SendNow can invoke it without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event Action<Exception> OnMessageException = ex => { };

        public IxvoNo.Common.StatefulEvent.IStatefulEvent<bool> HasDeferredData => hasDeferredData;
        /// <summary>
        /// True while the DeferredSender queue holds at least one message; kept in sync by
        /// OnDeferredSenderQueueLengthChanged.
        /// </summary>
        private readonly IxvoNo.Common.StatefulEvent.StatefulEventInt<bool> hasDeferredData = IxvoNo.Common.StatefulEvent.StatefulEventInt.Create(false);

        public IStatefulEvent<ConnectionState> State => state;
        private readonly StatefulEventInt<ConnectionState> state = StatefulEventInt.CreateEnum(ConnectionState.None);

        public IStatefulEvent<bool> NewMailAvailable => newMailAvailable;
        private readonly StatefulEventInt<bool> newMailAvailable = StatefulEventInt.Create(false);

        public IStatefulEvent<bool> ExternalRendererAvailable => externalRendererAvailable;
        private readonly StatefulEventInt<bool> externalRendererAvailable = StatefulEventInt.Create(false);
        
        public IStatefulEvent<bool> NewExternalRendererJobRequestAvailable => newExternalRendererJobRequestAvailable;
        private readonly StatefulEventInt<bool> newExternalRendererJobRequestAvailable = StatefulEventInt.Create(false);
        
        public IxvoNo.Common.StatefulEvent.IStatefulEvent<int> TransmitQueue => transmitQueue;
        /// <summary>
        /// Number of requests sent through SendNow that still wait for a reply, i.e. the length of
        /// listeners; deferred messages are not counted here.
        /// </summary>
        private IxvoNo.Common.StatefulEvent.StatefulEventInt<int> transmitQueue = IxvoNo.Common.StatefulEvent.StatefulEventInt.Create(0);

        public IServerAPI API => apiWrapper;

        public IServerAPIMonitor APIMonitor => apiMonitor;

        private APIWrapper apiWrapper;
        private APIMonitor apiMonitor;

        private int sessionId;
        private GlobalConfig globalCfg;
        private ClientConfig clientCfg;
        private ServerConfig serverConfig;

        private TestTools testTools;

        private Relay relay;
        private DeferredSender deferredSender;

        /// <summary>
        /// Pending replies in send order: SendNow enqueues one per request and OnPacketReceived
        /// resolves the oldest, so the server must answer in the order requests were sent.
        /// </summary>
        private readonly Queue<Deferred<Packet>> listeners = new Queue<Deferred<Packet>>();

        /// <summary>
        /// Earliest moment Update may reconnect after a Disconnect; until the first disconnect it
        /// keeps its default value.
        /// </summary>
        private DateTime nextTryConnectTime;

        //[ServerConnector debugger]
        internal DateTime GetNextTryConnectTime()
        {
            return nextTryConnectTime;
        }
        //[/ServerConnector debugger]

        public void Init(int sessionId, GlobalConfig globalCfg, ClientConfig clientCfg, ILocalCache localCache)
        {
            // Everything stored here is read later by SelectDatabase and ConnectToServer, so it
            // must be set before the connection starts at the end of Init.
            this.sessionId = sessionId;
            this.globalCfg = globalCfg;
            this.clientCfg = clientCfg;
            serverConfig = clientCfg.GetServerConfig();
            
            // Test settings come from the local cache when present; otherwise defaults are used,
            // and they drive network family selection and the debug overlay.
            if(!localCache.Typed.TryLoad(out testTools))
                testTools = new TestTools();

            // The relay and its handlers must exist before ConnectToServer runs; relay errors go
            // straight to Disconnect, and the relay's ping timer triggers Ping.
            relay = gameObject.AddComponent<Relay>();
            relay.OnPacketReceived += OnPacketReceived;
            relay.OnException += Disconnect;
            relay.OnTimeForPing += () => Ping();

            deferredSender = gameObject.AddComponent<DeferredSender>();
            deferredSender.Init(this, localCache);

            // The handler is also called once with the current length, so HasDeferredData is
            // correct even if the cache already held queued messages.
            deferredSender.TransmitQueue.OnValueChanged += OnDeferredSenderQueueLengthChanged;
            OnDeferredSenderQueueLengthChanged(deferredSender.TransmitQueue.Value);

            apiMonitor = new APIMonitor(this, deferredSender);
            apiWrapper = new APIWrapper(this);
            
            // The first connection attempt starts immediately; later attempts come from Update
            // after Disconnect has set nextTryConnectTime.
            ConnectToServer();
            
            //[ServerConnector debugger]
            if(testTools.showNetworkStatisticOngui)
                gameObject.AddComponent<ServerConnectorDebugger>();
            //[/ServerConnector debugger]
        }

        private void Update()
        {
            // Reconnects only when fully disconnected and the back-off time chosen by Disconnect
            // has passed; any other state means a connection is running or established.
            if(state.Value == ConnectionState.None && DateTime.UtcNow > nextTryConnectTime)
                ConnectToServer();
        }

        /// <summary>
        /// Remaining render time reported to the server in each external-renderer ping.
        /// </summary>
        private int secondsLeftToCompleteLastRenderJob;
        public void SetSecondsLeftToCompleteLastRenderJob(int secondsLeftToCompleteLastRenderJob)
        {
            this.secondsLeftToCompleteLastRenderJob = secondsLeftToCompleteLastRenderJob;
        }

        public void TryConnect()
        {
            // Ignored unless disconnected, so it cannot start a second connection while one is in
            // progress.
            if(state.Value == ConnectionState.None)
                ConnectToServer();
        }

        internal IPromise ForceSendExternalRendererPing()
        {
            // Only external-renderer clients use the PING_SR variant this forces.
            if(!clientCfg.externalRendererMode)
                throw new NotSupportedException();
            return Ping();
        }

        private IPromise Ping()
        {
            // External-renderer clients send PING_SR carrying the remaining render time and read
            // back whether a new job request is waiting; other clients send PING and read mail and
            // renderer availability.
            if(clientCfg.externalRendererMode)
            {
                PING_SR pingRequest = new PING_SR(secondsLeftToCompleteLastRenderJob);
                // SendNow is used so the ping skips the waiting rules in Send; it still fails if
                // StateChecker rejects PING in the current state.
                SendNow(pingRequest);
                return pingRequest.Promise.Done(result => newExternalRendererJobRequestAvailable.Set(ref result.newJobRequestAvailable));
            }
            PING ping = new PING();
            SendNow(ping);
            return ping.Promise.Done(result =>
            {
                newMailAvailable.Set(ref result.newMailAvailable);
                externalRendererAvailable.Set(ref result.externalRendererAvailable);
            });
        }

        private void OnDestroy()
        {
            // Rejects all pending requests and stops the relay when the component goes away.
            Disconnect(new Exception("server connector destroyed..."));
        }

        private void ConnectToServer()
        {
            // Each step of the chain advances the state; the first failing step calls Disconnect,
            // which resets the state to None.
            state.Set(ConnectionState.ConnectionInitiated);
            Collector.LogInfo(this, "connecting to server...");
            relay.Run(serverConfig, testTools).Done(socket =>
            {
                state.Set(ConnectionState.TcpConnected);
                Collector.LogInfo(this, $"connection to {socket.ConnectedAddress.extName}:{socket.ConnectedAddress.extPort} successful");
            }).Then(SelectDatabase).Done(() =>
            {
                state.Set(ConnectionState.DatabaseSelected);
            }).Fail(Disconnect);
        }

        private IPromise SelectDatabase()
        {
            Collector.LogInfo(this, "selecting database...");
            // The client ID joins the configured client name, the device identifier and the app
            // version with underscores; the session id is sent as text.
            INIT_2 init = new INIT_2(new INIT_2.InitData
            {
                ClientProtocolVersion = Vars.clientProtocolVersion,
                DatabaseInstanceID = serverConfig.databaseInstanceId,
                ClientID = $"{clientCfg.name}_{SystemInfo.deviceUniqueIdentifier}_{globalCfg.appVersion}",
                SessionID = sessionId.ToString()
            });
            SendNow(init);
            // Both handlers only log; the caller receives the same promise so ConnectToServer can
            // continue or fail on it.
            init.Promise.Done(() => Collector.LogInfo(this, $"database selected: {serverConfig.databaseInstanceId}"));
            init.Promise.Fail(ex => Collector.LogException(ex));
            return init.Promise;
        }

        public void Send(BaseMessage message)
        {
            // Messages that allow deferral are handed to DeferredSender and claimed right away
            // with no response, so the caller does not wait for the server.
            if (message.AllowDeferredSending)
            {
                deferredSender.Enqueue(message);
                message.ClaimResponse();
                return;
            }

            // Without a connection the message fails at once with a DisconnectException instead of
            // waiting for a reconnect.
            if (state.Value == ConnectionState.None)
            {
                //if sending dispatch delayed, its OK to send some messages without connecting to server immediately
                //(even when previous send failed because of server is temporary unavailable)
                message.ClaimResponse(new DisconnectException());
                return;
            }

            // While logged in and the deferred queue is not empty, the message waits until the
            // queue drains or the state changes, then runs through Send again so every rule is
            // rechecked.
            if (state.Value == ConnectionState.New && 
                deferredSender.TransmitQueue.Value > 0
                //in [login] state its bad to send synchronous request while deferred sender processing his queue, so we need to wait
            ) Timers.WaitForTrue(() => !(state.Value == ConnectionState.New && deferredSender.TransmitQueue.Value > 0)).Done(() => Send(message));
                
            else if(
                //in such states server doesn't process packets with such names
                (state.Value == ConnectionState.ConnectionInitiated || 
                state.Value == ConnectionState.TcpConnected || 
                state.Value == ConnectionState.DatabaseSelected) && !StateChecker.IsAllowed(message.GetType(), state.Value)
            ) Timers.WaitForTrue(() => !((state.Value == ConnectionState.ConnectionInitiated || 
                                          state.Value == ConnectionState.TcpConnected || 
                                          state.Value == ConnectionState.DatabaseSelected) && !StateChecker.IsAllowed(message.GetType(), state.Value))).Done(() => Send(message));

            else SendNow(message);
        }

        //this method sends message to server directly, ignoring [state] variable
        //use it only inside this class methods
        internal void SendNow(BaseMessage message)
        {
            // Errors raised by the message are forwarded to OnMessageException.
            message.OnException += ex => OnMessageException.Invoke(ex);
            
            // Requests the current state does not permit fail immediately and never reach the
            // relay or the listeners queue.
            if(!StateChecker.IsAllowed(message.GetType(), state.Value))
            {
                var exception = new Exception($"can't send [{message.Request.opCode}] packet to server: server status is [{state.Value}]");
                Collector.LogException(exception);
                message.ClaimResponse(exception);
                return;
            }
            
            Deferred<Packet> deferred = Deferred<Packet>.GetFromPool();
            deferred.Done(response =>
            {
                // A reply with a different opcode means the FIFO pairing is out of step; the
                // message fails and the pairing is not repaired here.
                if (message.Request.opCode != response.opCode) 
                {
                    var exception = new Exception($"request {message.Request.opCode} and response {response.opCode} doesn't match. can't continue, please reconnect.");
                    Collector.LogException(exception);
                    message.ClaimResponse(exception);
                    return;
                }
                
                message.ClaimResponse(response);
            });
            deferred.Fail(ex =>
            {
                // Runs when Disconnect rejects the pending entry, passing the disconnect exception
                // to the message.
                message.ClaimResponse(ex);
            });
            
            // The listener is queued before the request is sent so a reply can always find it.
            listeners.Enqueue(deferred);
            relay.Send(message.Request);
            transmitQueue.Set(listeners.Count);
        }

        public void HandleSuccessLogin()
        {
            // Login is accepted only from DatabaseSelected; in any other state only an error is
            // logged and the state stays unchanged.
            if (state.Value == ConnectionState.DatabaseSelected)
            {
                state.Set(ConnectionState.New);
            }
            else
                Collector.LogError(this, "trying to login from state " + state.Value);
        }

        public void HandleSuccessLogout()
        {
            // Logout returns to DatabaseSelected only from New; otherwise it logs and does
            // nothing.
            if (state.Value == ConnectionState.New)
            {
               state.Set(ConnectionState.DatabaseSelected);
            }
            else
                Collector.LogError(this, "trying to logout from state " + state.Value);
        }

        private void OnPacketReceived(Packet packet)
        {
            // Resolves the oldest pending request with this packet, relying on replies arriving in
            // request order.
            listeners.Dequeue().Resolve(packet);
            transmitQueue.Set(listeners.Count);
        }

        private void Disconnect(Exception ex)
        {
            // Stops the relay only if it is still connected; the rest runs in every case so state
            // and queues are reset.
            if (relay.Connected.Value)
                relay.Stop();
            state.Set(ConnectionState.None);

            // Every waiting request is rejected with the same exception, and TransmitQueue drops
            // to zero.
            while (listeners.Count > 0)
                listeners.Dequeue().Reject(ex);
            transmitQueue.Set(listeners.Count);
            
            // After the last server in the list a longer pause is used before starting again from
            // the first server; otherwise the shorter per-server pause applies.
            float secondsBeforeNextAttept = relay.IsLastServerInListReached()
                                            ? serverConfig.secondsBeforeStartServerListFromBeginning
                                            : serverConfig.secondsBeforeNextServerAttempt;
            
            Collector.LogInfo(this, $"next connect attempt after {secondsBeforeNextAttept} seconds");
            nextTryConnectTime = DateTime.UtcNow.AddSeconds(secondsBeforeNextAttept);
        }
        
        private void OnDeferredSenderQueueLengthChanged(int queueLength)
        {
            // Turns the queue length into a flag: 0 gives false, any positive length gives true.
            hasDeferredData.Set(queueLength > 0);
        }

        //[ServerConnector debugger]
        internal string GetAllowedNetworkProtocols()
        {
            // Both flags come from TestTools; the returned text is shown by the debugger overlay.
            var ipv4 = testTools.ipv4NetworkEnabled;
            var ipv6 = testTools.ipv6NetworkEnabled;
            
            if(ipv4 && ipv6)
                return "IPv4 & IPv6";
            if(ipv4)
                return "IPv4";
            if(ipv6)
                return "IPv6";
            return "NONE"; 
        }

        internal string GetAPIMonitorInfo()
        {
            return apiMonitor.GetInfo();
        }
        //[/ServerConnector debugger]
    }
}
