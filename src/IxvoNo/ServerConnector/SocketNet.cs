/*
 * TCP socket implementation that connects to one address from the configured server list, chosen
 * by attempt number. The IPv4 and IPv6 connects run at the same time on background threads, the
 * first success keeps its socket and the later one is closed. When the address is a SOCKS gate,
 * the chain then resolves the internal server to an IPv4 address, sends a SOCKS4-format connect
 * request and waits for the 8-byte reply before the promise resolves.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Threads;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class SocketNet : SocketBase
    {
        private Socket socket;
        private ServerConfig.Address address;

        protected override IPromise Connect()
        {
            ServerConfig.Address[] addresses = serverConfig.socketServers;
            // Cycles through the list: with 3 servers, attempt 4 uses index 1.
            address = addresses[attemptNumber % addresses.Length];

            IPromise promise = ConnectInternal(address);

            if (address.isBehindSocks5Gate)
            {
                string internalServerName = address.intName;
                ushort internalServerPort = address.intPort;
                IPAddress internalServerIP = null;
                
                // The resolved address is stored in a captured local by the first step and read by
                // the request step that runs after it.
                promise = promise.Then(() => GetHostIPByName(internalServerName).Done(serverIP => internalServerIP = serverIP))
                                 .Then(() => SendSocks5Request(internalServerIP, internalServerPort))
                                 .Then(ReceiveSocks5Response);
            }

            return promise;
        }

        public override bool Connected => socket != null && socket.Connected;
        
        public override int AvailableBytes => socket.Available;

        public override ServerConfig.Address ConnectedAddress => address;
        
        /// <summary>
        /// True when this attempt used the last entry of the list: with 3 servers, attempt 2 gives
        /// (2 + 1) % 3 = 0.
        /// </summary>
        public override bool LastServerInAddressesListReached => (attemptNumber + 1) % serverConfig.socketServers.Length == 0;
        
        public override void Receive(byte[] buffer, int offset, int size)
        {
            socket.Receive(buffer, offset, size, SocketFlags.None);
        }
        
        public override void Send(byte[] data, int offset, int size)
        {
            socket.Send(data, offset, size, SocketFlags.None);
        }

        public override void Destroy()
        {
            // Closing the socket and clearing the field make Connected false before the component
            // itself is destroyed.
            if(socket != null)
            {
                Kill(socket);
                socket = null;
            }
            Destroy(this);
        }
        
        private static void Kill(Socket socket)
        {
            // Errors while shutting down or closing are swallowed, so Kill can be used on sockets
            // in any state.
            try
            {
                if(socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Disconnect(false);
                }
                socket.Close();
            }
            catch
            {
            }
        }

        private IPromise ConnectInternal(ServerConfig.Address address)
        {
            bool ipv4NetworkEnabled = testTools.ipv4NetworkEnabled;
            bool ipv6NetworkEnabled = testTools.ipv6NetworkEnabled;

            // A literal address fixes the family, so the other family's attempt is disabled and
            // fails at once.
            if (IPAddress.TryParse(address.extName, out IPAddress ip))
            {
                if(ip.AddressFamily == AddressFamily.InterNetwork)
                    ipv6NetworkEnabled = false;
                else if(ip.AddressFamily == AddressFamily.InterNetworkV6)
                    ipv4NetworkEnabled = false;
                else
                    Collector.LogError(this, $"ipaddress with unknown ipaddress family: {ip.AddressFamily}");
            }

            Deferred result = Deferred.GetFromPool();
            bool alreadyCompleted = false;
            // Counts the two connect attempts still running; a failure rejects the result only
            // when both have finished and neither succeeded.
            int unfinishedTasksCount = 2;

            void HandleConnection(AddressFamily addressFamily, bool networkEnabled)
            {
                Socket socket = null;
                // Always is attached before Done and Fail, so the count is lowered before either
                // of them checks it.
                ThreadedPromises.InAnotherThread(() => ConnectThread(address, addressFamily, networkEnabled).Done(s => socket = s))
                 .Always(() => unfinishedTasksCount--)
                 .Done(() =>
                 {
                     Collector.LogInfo(this, $"connect to {address} using {addressFamily} success, already completed: {alreadyCompleted}");
                     // The first success keeps its socket; a success that arrives later closes its
                     // own socket.
                     if (!alreadyCompleted)
                     {
                         this.socket = socket;
                         alreadyCompleted = true;
                         result.Resolve();
                     }
                     else
                         Kill(socket);
                 })
                 .Fail(ex =>
                 {
                     Collector.LogInfo(this, $"connect to {address} using {addressFamily} failed ({ex.Message})");
                     if(!alreadyCompleted && unfinishedTasksCount == 0)
                     {
                         alreadyCompleted = true;
                         result.Reject(ex);
                     }
                 });
            }

            HandleConnection(AddressFamily.InterNetwork, ipv4NetworkEnabled);
            HandleConnection(AddressFamily.InterNetworkV6, ipv6NetworkEnabled);

            return result;
        }

        private static IPromise<Socket> ConnectThread(ServerConfig.Address address, AddressFamily addressFamily, bool networkEnabled)
        {
            if(!networkEnabled)
                return Deferred<Socket>.Rejected(new NotSupportedException("no supported network connection found"));
            
            Socket result = null;
            try
            {
                result = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Receive buffer of one million bytes; NoDelay false leaves Nagle's algorithm on,
                // so small writes may be combined.
                result.ReceiveBufferSize = 1000000;
                result.NoDelay = false;
                // Blocking connect by host name and port; it runs on a background thread started
                // by ConnectInternal.
                result.Connect(address.extName, address.extPort);
                return Deferred<Socket>.Resolved(result);
            }
            catch (Exception ex)
            {
                // A socket that was created but failed to connect is shut down if needed and
                // closed before the error is returned.
                if (result != null)
                {
                    if(result.Connected)
                        result.Shutdown(SocketShutdown.Both);
                    result.Close();
                }
                return Deferred<Socket>.Rejected(ex);
            }
        }

        private IPromise SendSocks5Request(IPAddress destinationIp, ushort destinationPort)
        {
            try
            {
                byte[] data = GenerateSocks5Request(destinationIp, destinationPort);
                Send(data, 0, data.Length);
                return Deferred.Resolved();
            }
            catch (Exception ex)
            {
                Collector.LogException(ex);
                return Deferred.Rejected(ex);
            }
        }
        
        private IPromise ReceiveSocks5Response()
        {
            Deferred deferred = Deferred.GetFromPool();
            // Polls until the full 8-byte reply has arrived before reading it.
            Timers.WaitForTrue(() => socket.Available >= 8).Done(() =>
            {
                byte[] responseData = new byte[8];
                Receive(responseData, 0, 8);
                // The second byte is the reply code; 90 (0x5A) means the request was granted, any
                // other value rejects the chain.
                byte responseCode = responseData[1];

                if (responseCode == 90)
                    deferred.Resolve();
                else
                    deferred.Reject(new Exception($"proxy resonse: 0x{responseCode:X}, expected: 0x5A"));
            });
            deferred.Fail(ex => Collector.LogException(ex));
            return deferred;
        }

        private byte[] GenerateSocks5Request(IPAddress destinationIp, ushort destinationPort)
        {
            byte[] authentication = new byte[0];

            // Request layout: version byte 4, command 1 (connect), two port bytes, four address
            // bytes, then a user id (empty here) ended by a zero byte, 9 bytes in all.
            byte[] data = new byte[9 + authentication.Length];
            data[0] = 0x04;
            data[1] = 0x01;
            
            byte[] port = BitConverter.GetBytes(destinationPort);
            // The port is written most significant byte first: with BitConverter's little-endian
            // output, 8080 becomes 0x90 0x1F and is reversed to 0x1F 0x90.
            Array.Reverse(port);
            port.CopyTo(data, 2);
            
            // The address bytes fill offsets 4 to 7, which fits an IPv4 address; GetHostIPByName
            // only returns IPv4 for host names.
            destinationIp.GetAddressBytes().CopyTo(data, 4);
            authentication.CopyTo(data, 8);
            data[8 + authentication.Length] = 0;

            return data;
        }
        
        private static IPromise<IPAddress> GetHostIPByName(string hostName)
        {
            // A literal IP address is returned at once without a DNS lookup.
            if (IPAddress.TryParse(hostName, out IPAddress ip)) 
                return Deferred<IPAddress>.GetFromPool().Resolve(ip);
            
            Deferred<IPAddress> deferred = Deferred<IPAddress>.GetFromPool();
            IPAddress[] hostIPs = null;
            ThreadedPromises.InAnotherThread(() =>
            {
                try
                {
                    hostIPs = Dns.GetHostAddresses(hostName);
                    return Deferred.Resolved();
                }
                catch (Exception ex)
                {
                    return Deferred.Rejected(ex);
                }
            }).Done(() =>
            {
                // Only IPv4 results are kept and one is picked at random; no IPv4 result, or a
                // failed lookup, rejects the promise.
                IPAddress[] ipv4HostIPs = hostIPs?.Where(hostIP => hostIP.AddressFamily == AddressFamily.InterNetwork).ToArray();
                if (ipv4HostIPs != null && ipv4HostIPs.Length != 0)
                    deferred.Resolve(ipv4HostIPs[UnityEngine.Random.Range(0, ipv4HostIPs.Length)]);
                else
                    deferred.Reject(new Exception($"no IP addresses found for host name {hostName}"));
            }).Fail(ex => deferred.Reject(ex));
            deferred.Fail(ex => Collector.LogException(ex));
            return deferred;
        }
    }
}
