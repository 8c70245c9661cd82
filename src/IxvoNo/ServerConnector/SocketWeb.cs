/*
 * Carries the connector's byte stream over a WebSocket, choosing the server from the configured
 * web-socket list in rotation by attempt number. Connect builds the socket and returns a promise
 * that settles once the socket's connect coroutine ends. The promise is rejected when the socket
 * reports an error. Incoming data is pulled from the socket into an internal byte list whenever
 * AvailableBytes is read, and Receive drains that list in arrival order.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;

namespace IxvoNo.ServerConnector
{
    public class SocketWeb : SocketBase
    {
        #region Nested types and enums

        #endregion

        #region Public data and properties
        #endregion

        #region Public events
        #endregion

        #region Public methods
        protected override IPromise Connect()
        {
            Configuration.ServerConfig.Address[] connectTo = serverConfig.webSocketServers;
            // Round robin over the list: with three servers, attempt 4 picks index 1. An empty
            // list makes the modulo throw DivideByZeroException.
            address = connectTo[attemptNumber % connectTo.Length];
            Uri uri = new Uri(string.Format("{0}:{1}", address.extName, address.extPort));
            socket = new WebSocket(uri);
            Deferred deferred = Deferred.GetFromPool();
            // The promise settles only after the connect coroutine finishes; a null or empty error
            // string counts as success.
            Timers.WaitForCoroutine(socket.Connect()).Done(() =>
                                                               {
                                                                   if (string.IsNullOrEmpty(socket.error))
                                                                       deferred.Resolve();
                                                                   else
                                                                       deferred.Reject(
                                                                                       new Exception(
                                                                                                     string.Format("WebSocket native error: {0} ({1})", socket.error, address)));
                                                               });
            return deferred;
        }

        public override bool Connected
        {
            get { return socket != null && string.IsNullOrEmpty(socket.error); }
        }

        public override int AvailableBytes
        {
            get
            {
                // Reading this property has a side effect: whatever the socket has received is
                // appended to receiveBuffer, so the count includes newly arrived bytes.
                byte[] arrayRecv = socket.Recv();
                if (arrayRecv != null)
                    receiveBuffer.AddRange(arrayRecv);
                return receiveBuffer.Count;
            }
        }

        public override ServerConfig.Address ConnectedAddress
        {
            get { return address; }
        }

        public override bool LastServerInAddressesListReached
        {
            // True when the current attempt used the last list entry: with three servers, attempts
            // 2, 5 and 8 report true.
            get { return (attemptNumber + 1) % serverConfig.webSocketServers.Length == 0; }
        }

        public override void Receive(byte[] buffer, int offset, int size)
        {
            // Going through AvailableBytes pulls pending socket data first. At most size bytes are
            // copied and then removed from the front, so the next call continues where this one
            // stopped.
            int toMove = Math.Min(AvailableBytes, size);
            receiveBuffer.CopyTo(0, buffer, offset, toMove);
            receiveBuffer.RemoveRange(0, toMove);
        }

        public override void Send(byte[] data, int offset, int size)
        {
            // The socket's Send takes a whole array, so the requested slice is copied into an
            // array of its own first.
            byte[] buffer = new byte[size];
            Array.Copy(data, offset, buffer, 0, size);
            socket.Send(buffer);
        }

        public override void Destroy()
        {
            if (socket != null)
                socket.Close();
            Destroy(this);
        }
        #endregion

        #region Non-public data and properties
        private List<byte> receiveBuffer = new List<byte>();
        private WebSocket socket;
        private Configuration.ServerConfig.Address address;

        #endregion

        #region Non-public methods

        #endregion
    }
}
