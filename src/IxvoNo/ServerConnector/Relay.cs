/*
 * Manages one server connection at a time by combining a Creator, TrafficMonitor, Reader and
 * Writer added to the same GameObject. The connected flag drives their lifecycle. Turning true
 * starts the monitor, reader and writer on the new socket; turning false stops them and destroys
 * the socket. Errors from the reader, the writer, a monitor timeout or the per-frame socket check
 * all pass through OnTrafficException, which drops the connection and raises OnException. Run
 * creates a new socket for each attempt, and Send forwards packets to the writer only while
 * connected.
 */
using System;
using IxvoNo.API;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Relay : MonoBehaviour
    {
        public event Action<Packet> OnPacketReceived = x => { };
        public event Action<Packet> OnPacketSent = x => { };
        public event Action<Exception> OnException = x => { };
        public event Action OnTimeForPing = () => { };

        private readonly StatefulEventInt<bool> connected = StatefulEventInt.Create(false);
        public IStatefulEvent<bool> Connected { get { return connected; } }

        public string TrafficMonitorInfo { get { return trafficMonitor.GetStatisticInfo(); } }

        private ServerConfig serverConfig;
        private TestTools testTools;

        private SocketBase socket;
        private TrafficMonitor trafficMonitor;
        private Creator creator;
        private Reader reader;
        private Writer writer;

        /// <summary>
        /// Starts at -1 so that the first Run passes attempt number 0 to the Creator.
        /// </summary>
        private int attemptNumber = -1;

        private void Awake()
        {
            connected.Set(false);

            creator = gameObject.AddComponent<Creator>();
            InitTrafficMonitor();
            InitReader();
            InitWriter();

            // This handler uses the socket field, so the socket must be set before connected turns
            // true.
            connected.OnValueChanged += state =>
            {
                if (!state)
                {
                    trafficMonitor.Stop();
                    reader.Stop();
                    writer.Stop();
                    if (socket != null) socket.Destroy();
                    socket = null;
                }
                else
                {
                    trafficMonitor.Run(serverConfig);
                    reader.Run(socket, serverConfig);
                    writer.Run(socket, serverConfig);
                }
            };
        }

        private void InitTrafficMonitor()
        {
            trafficMonitor = gameObject.AddComponent<TrafficMonitor>();
            trafficMonitor.TimeoutSymptom.OnValueChanged += (timeout) =>
            {
                if(timeout)
                {
                    OnTrafficException(new TimeoutException());
                }
            };
            trafficMonitor.TimeForPing.OnValueChanged += (timeForPing) =>
            {
                // The monitor is told a ping went out before subscribers are asked to send it.
                if(timeForPing)
                {
                    trafficMonitor.NotifyAboutPingPacketSent();
                    OnTimeForPing();
                }
            };
        }

        private void InitWriter()
        {
            writer = gameObject.AddComponent<Writer>();
            writer.OnPacketSent += (packet, bytes) =>
            {
                trafficMonitor.NotifyAboutPacketSent(bytes);
                LogHelper.Collector.LogInfo(this, string.Format("TX-{0}: {1}", trafficMonitor.PacketsSent.Value, packet));
                OnPacketSent(packet);
            };

            writer.OnException += (exception) =>
            {
                OnTrafficException(exception);
            };
        }

        private void InitReader()
        {
            reader = gameObject.AddComponent<Reader>();
            reader.OnPacketReceived += (packet, bytes) =>
            {
                trafficMonitor.NotifyAboutPacketReceived(bytes);
                LogHelper.Collector.LogInfo(this, string.Format("RX-{0}: {1}", trafficMonitor.PacketsReceived.Value, packet));
                OnPacketReceived(packet);
            };

            reader.OnException += (exception) =>
            {
                OnTrafficException(exception);
            };
        }

        private void OnTrafficException(Exception exception)
        {
            // Only the first error while connected has any effect. Later errors from the other
            // components during the same teardown are ignored.
            if (connected.Value)
            {
                connected.Set(false);
                OnException(exception);

                LogHelper.Collector.LogException(exception);
            }
        }

        private void Update()
        {
            // Polls the socket every frame to catch a disconnect that neither the reader nor the
            // writer has reported.
            if (connected.Value && !socket.Connected)
            {
                OnTrafficException(new DTS.Exceptions.DisconnectException("relay detected connection lost"));
            }
        }

        public IPromise<SocketBase> Run(ServerConfig serverConfig, TestTools testTools)
        {
            this.serverConfig = serverConfig;
            this.testTools = testTools;

            attemptNumber++;
            var promise = creator.CreateOne(serverConfig, attemptNumber, testTools);

            promise.Done((socket) =>
            {
                // Assigned before connected is set, because the connected handler passes this
                // socket to the reader and the writer.
                this.socket = socket;
                connected.Set(true);
            });

            promise.Fail((ex) =>
            {
                connected.Set(false);
                // The caller still receives the rejection through the returned promise.
                LogHelper.Collector.LogException(ex);
            });

            return promise;
        }

        /// <summary>
        /// Reflects the socket from the most recent creation attempt.
        /// </summary>
        public bool IsLastServerInListReached()
        {
            return creator.LastServerInAddressesListReached.Value;
        }

        public void Send(Packet packet)
        {
            if (connected.Value)
            {
                writer.SendPacket(packet);
            }
            else
            {
                LogHelper.Collector.LogError(this, "can't send packet - relay is not connected");
            }
        }

        /// <summary>
        /// Teardown runs through the connected handler, which stops the components and destroys the
        /// socket.
        /// </summary>
        public void Stop()
        {
            connected.Set(false);
        }
    }
}
