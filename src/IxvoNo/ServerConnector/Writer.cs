/*
 * Sends queued packets over a socket from a Unity coroutine, spreading the work across frames. Run
 * attaches the socket and starts the coroutine, and SendPacket only enqueues. The coroutine
 * dequeues one packet at a time, checks it, writes it in chunks, and then raises OnPacketSent with
 * the byte count. Any failure raises OnException and ends the coroutine while the socket stays
 * attached, so Stop has to be called before Run can start it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using UnityEngine;
using InvalidOperationException = System.InvalidOperationException;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// Prototype of <see cref="IxvoNo.Common.IEventOrientedComponent"/>
    /// Что делает: Идёт в сокет и пишет, пишет, пишет. Если прерывает работу по любому поводу, то дёргает exception
    /// </summary>
    public class Writer : MonoBehaviour
    {
        #region Nested types and enums
        #endregion

        #region Public events
        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscribers never meets
        /// a null delegate.
        /// </summary>
        public event Action<IxvoNo.API.Packet, uint> OnPacketSent = (x,y) => { };
        public event Action<Exception> OnException = x => { };
        #endregion

        #region Public methods
        public void Run(SocketBase socket, ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;
            // A non-null socket marks the writer as running. A second Run is logged and ignored,
            // but the configuration passed to it has already been stored.
            if (this.socket != null)
            {
                LogHelper.Collector.LogError(this, "SockerWriter.Run() executed second time");
                return;
            }
            sendQueue.Clear();
            this.socket = socket;
            coroutine = StartCoroutine(Send());
        }

        public void Stop()
        {
            if (socket == null)
            {
                LogHelper.Collector.LogError(this, "SockerWriter.Stop() executed second time");
                return;
            }

            // Clearing the queue discards packets that were queued but not yet written.
            StopCoroutine(coroutine);
            sendQueue.Clear();
            socket = null;
            coroutine = null;
        }

        public void SendPacket(IxvoNo.API.Packet packet)
        {
            if (socket == null)
            {
                LogHelper.Collector.LogError(this, "SockerWriter.SendPacket() executed in stopped state");
                return;
            }
            // Packets go out first in, first out; nothing is written until the coroutine's next
            // frame.
            sendQueue.Enqueue(packet);
        }

        #endregion

        #region Non-public data and properties

        private ServerConfig serverConfig;
        private readonly Queue<IxvoNo.API.Packet> sendQueue = new Queue<IxvoNo.API.Packet>();
        private SocketBase socket;
        private Coroutine coroutine;

        #endregion

        #region Non-public methods

        private IEnumerator Send()
        {
            while (true)
            {
                // The loop waits at least one frame each time, then frame by frame until something
                // is queued.
                yield return null;

                while (sendQueue.Count <= 0)
                {
                    yield return null;
                }

                if (socket == null)
                {
                    OnException(new InvalidOperationException("socket is not available"));
                    yield break;
                }

                if (!socket.Connected)
                {
                    OnException(new DisconnectException("socket writer detected connection lost"));
                    yield break;
                }

                IxvoNo.API.Packet packet = sendQueue.Dequeue();
                yield return null;

                if (packet == null)
                {
                    OnException(new ArgumentNullException(@"packet"));
                    yield break;
                }

                // A packet over maxPacketSize ends the writer with a DisconnectException instead
                // of being skipped.
                if (packet.DataLength > serverConfig.maxPacketSize)
                {
                    string reason = string.Format("sending packet too large. packet bytes: {0}, packet size: {1}",
                        packet, packet.DataLength);
                    OnException(new DisconnectException(reason));
                    yield break;
                }


                byte[] outgoingArray = packet.GetRawContent();

                int sendPosition = 0;
                int chunkCounter = 0;

                while (sendPosition < outgoingArray.Length)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket writer detected connection lost"));
                        yield break;
                    }

                    // With a chunk size of 1024, a 10,000-byte packet goes out as nine 1024-byte
                    // chunks and one of 784 bytes. The connection is rechecked before each chunk.
                    int bytesToSend = Mathf.Min(outgoingArray.Length - sendPosition, serverConfig.outgoingChunkSize);
                    socket.Send(outgoingArray, sendPosition, bytesToSend);
                    sendPosition += bytesToSend;

                    // After every 50th chunk the coroutine yields a frame, so a packet of 120
                    // chunks spans two extra frames.
                    if (++chunkCounter%50 == 0)
                    {
                        yield return null;
                    }
                }

                yield return null;
                OnPacketSent(packet, (uint) outgoingArray.Length);
            }
        }
        #endregion
    }
}
