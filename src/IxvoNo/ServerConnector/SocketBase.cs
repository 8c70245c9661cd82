/*
 * Abstract socket component used for server connections. Run stores the server configuration,
 * attempt number and test settings and then calls the subclass's Connect, so these values are
 * already set when Connect reads them; the other members expose connection status and raw byte
 * send and receive to the subclass's socket.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public abstract class SocketBase : MonoBehaviour
    {
        protected ServerConfig serverConfig { get; private set; }
        /// <summary>
        /// Passed on every Run; subclasses use it to choose which server address to try.
        /// </summary>
        protected int attemptNumber { get; private set; }
        protected TestTools testTools { get; private set; }
        
        public IPromise Run(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            this.serverConfig = serverConfig;
            this.attemptNumber = attemptNumber;
            this.testTools = testTools;
            return Connect();
        }
        
        protected abstract IPromise Connect();
        
        public abstract bool Connected { get; }
        
        public abstract int AvailableBytes { get; }
        
        public abstract ServerConfig.Address ConnectedAddress { get; }

        public abstract bool LastServerInAddressesListReached { get; }

        public abstract void Receive(byte[] buffer, int offset, int size);
        
        public abstract void Send(byte[] data, int offset, int size);

        public abstract void Destroy();
    }
}
