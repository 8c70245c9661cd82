/*
 * Reads length-prefixed packets from a socket inside a coroutine, spreading the work across
 * frames, and raises OnPacketReceived with each complete packet and its byte size. Each packet
 * starts with a six-byte header, from which Packet derives the content length. The full size is
 * header plus content, and a packet larger than the configured maximum is rejected. A lost
 * connection or an oversized packet raises OnException with a DisconnectException and ends the
 * coroutine. Run starts reading once; Stop halts it and clears the socket so that Run can be
 * called again.
 */
using System;
using System.Collections;
using IxvoNo.API;
using IxvoNo.Common;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Reader : MonoBehaviour
    {
        private const int headerLength = 6;

        /// <summary>
        /// Both events start with empty handlers, so they can be invoked even with no subscribers.
        /// </summary>
        public event Action<Packet, uint> OnPacketReceived = (x, y) => { };
        public event Action<Exception> OnException = (x) => { };

        private ServerConfig serverConfig;
        private SocketBase socket;
        private Coroutine coroutine;

        public void Run(SocketBase socket, ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;

            // A non-null socket means a read loop is already running.
            if (this.socket != null)
            {
                LogHelper.Collector.LogError(this, "SocketReader.Run() executed second time");
                return;
            }

            this.socket = socket;
            coroutine = StartCoroutine(Read());
        }

        public void Stop()
        {
            if (socket == null)
            {
                LogHelper.Collector.LogError(this, "SocketReader.Stop() executed second time");
                return;
            }

            StopCoroutine(coroutine);
            socket = null;
            coroutine = null;
        }

        private IEnumerator Read()
        {
            while (true)
            {
                yield return null;

                // Waits until a whole header is available, so the content length can be parsed
                // from it.
                while (socket.AvailableBytes < headerLength)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket reader detected connection lost"));
                        yield break;
                    }
                    yield return null;
                }

                var packetBytes = new byte[headerLength];
                socket.Receive(packetBytes, 0, headerLength);
                yield return null;

                int receivedSize = headerLength;
                var fullSize = headerLength +
                               (int) Packet.GetContentLengthFromPacketHeader(packetBytes);

                // The size is checked before resizing, so an oversized length never allocates a
                // buffer.
                if (fullSize > serverConfig.maxPacketSize)
                {
                    OnException(new DisconnectException(string.Format("received packet too large. packet bytes: {0}, packet size: {1}", BitConverter.ToString(packetBytes), fullSize)));
                    yield break;
                }

                Array.Resize(ref packetBytes, fullSize);

                while (receivedSize < fullSize)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket reader detected connection lost"));
                        yield break;
                    }

                    var remainderLength = socket.AvailableBytes;
                    // Reads no more than this packet still needs and leaves any bytes of the next
                    // packet in the socket. For example, with fullSize 16, 6 bytes received and 20
                    // available, only 10 are read.
                    if(remainderLength + receivedSize > fullSize)
                    {
                        remainderLength = fullSize - receivedSize;
                    }

                    if(remainderLength > 0)
                    {
                        socket.Receive(packetBytes, receivedSize, remainderLength);
                        receivedSize += remainderLength;
                    }
                    
                    yield return null;
                }

                // The loop then starts over for the next header, after at least one more frame.
                OnPacketReceived(new Packet(packetBytes), (uint) fullSize);
            }
        }

    }
}
