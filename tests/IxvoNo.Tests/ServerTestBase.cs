/*
 * Gives each test class a StandInServer seeded from ServerState.DefaultSeedPath, a free loopback
 * port and a Root GameObject that the client services are added to. Connect points the socket and
 * WebSocket entries of the server config at that port and adds LocalCache and ServerConnector.
 * Start calls Connect and then adds Data and Profile, which use them. Reach and Settle run
 * FrameLoop until a state or a promise outcome appears. Dispose destroys the root and stops the
 * server before TestEnvironment removes the data folder.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Server;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>The stand-in server on a free port and the program's services joined as Root joins them.</summary>
    public abstract class ServerTestBase : TestEnvironment
    {
        public const string AdminEMail = "admin@ixvono.test";
        public const string AdminPassword = "ixvono-admin";

        protected StandInServer server = new StandInServer(ServerState.Load(ServerState.DefaultSeedPath));
        protected GameObject root = new GameObject("Root");
        protected readonly int port = FreePort();
        protected ILocalCache localCache;
        protected IServerConnector connector;
        private bool serverStarted;
        protected IData data;
        protected IProfile profile;

        internal static int FreePort()
        {
            // Binding to port 0 lets the operating system pick an unused loopback port; the probe
            // is stopped at once and only the port number is kept.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        protected IServerConnector Connect(bool serverUp = true, float secondsBetweenPings = 10)
        {
            // serverStarted keeps the server from being started twice when Connect is called
            // again.
            if (serverUp && !serverStarted)
            {
                server.Start(port);
                serverStarted = true;
            }
            var globalConfig = Resources.Load<GlobalConfig>("GlobalConfig");
            var clientConfig = Resources.Load<ClientConfig>("ClientConfig");
            var serverConfig = clientConfig.GetServerConfig();
            // Both transports get the same port, so whichever one the connector picks reaches the
            // same server.
            serverConfig.socketServers[0].extPort = (ushort)port;
            serverConfig.webSocketServers[0].extPort = (ushort)port;
            serverConfig.secondsBetweenPings = secondsBetweenPings;
            serverConfig.secondsBeforeStartServerListFromBeginning = 0.2f;
            localCache = root.AddComponent<IxvoNo.LocalCache.LocalCache>();
            localCache.Init(globalConfig);
            // The TestTools record is saved only when the cache has none; it turns on the network
            // statistic overlay that the traffic test reads.
            if (!localCache.Typed.Exists<TestTools>()) localCache.Typed.Save(new TestTools { showNetworkStatisticOngui = true });
            connector = root.AddComponent<IxvoNo.ServerConnector.ServerConnector>();
            connector.Init(1, globalConfig, clientConfig, localCache);
            return connector;
        }

        /// <summary>Connects, then Data.Init and Profile.Init.</summary>
        protected void Start(float secondsBetweenPings = 10, bool startServer = true)
        {
            Connect(startServer, secondsBetweenPings);
            data = root.AddComponent<IxvoNo.Data.Data>();
            data.Init(connector, localCache, null);
            profile = root.AddComponent<IxvoNo.Profile.Profile>();
            profile.Init(data, connector, localCache, Resources.Load<ClientConfig>("ClientConfig"));
        }

        /// <summary>Stops the program as quitting does, keeping its local cache; the next Start is the next start.</summary>
        protected void Quit()
        {
            UnityEngine.Object.Destroy(root);
            // The connector, data and profile fields still point at the destroyed components until
            // Connect or Start runs again.
            root = new GameObject("Root");
        }

        /// <summary>
        /// Returns false instead of failing when the state is not reached, so callers wrap it in
        /// Assert.True.
        /// </summary>
        protected bool Reach(ConnectionState state) => FrameLoop.RunUntil(() => connector.State.Value == state, 10);

        protected T Settle<T>(IPromise<T> promise, out Exception error)
        {
            T value = default;
            Exception failure = null;
            bool settled = false;
            // On success value holds the result and failure stays null; on failure value stays
            // default. A promise that never settles fails the test.
            promise.Done(v => value = v).Fail(ex => failure = ex).Always(() => settled = true);
            Assert.True(FrameLoop.RunUntil(() => settled, 10), "the promise did not settle");
            error = failure;
            return value;
        }

        protected Exception Settle(IPromise promise)
        {
            Exception failure = null;
            bool settled = false;
            promise.Fail(ex => failure = ex).Always(() => settled = true);
            Assert.True(FrameLoop.RunUntil(() => settled, 10), "the promise did not settle");
            // Null means the promise settled without an error.
            return failure;
        }

        public override void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            server.Dispose();
            base.Dispose();
        }
    }
}
