using System;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Server;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class ServerConnectorTests : TestEnvironment
    {
        private readonly StandInServer server = new StandInServer(ServerState.Load(ServerState.DefaultSeedPath));
        private readonly GameObject root = new GameObject("Root");
        private ILocalCache localCache;

        private IServerConnector Connect()
        {
            server.Start(0);
            var globalConfig = Resources.Load<GlobalConfig>("GlobalConfig");
            var clientConfig = Resources.Load<ClientConfig>("ClientConfig");
            clientConfig.GetServerConfig().socketServers[0].extPort = (ushort)server.Port;
            localCache = root.AddComponent<IxvoNo.LocalCache.LocalCache>();
            localCache.Init(globalConfig);
            var connector = root.AddComponent<IxvoNo.ServerConnector.ServerConnector>();
            connector.Init(1, globalConfig, clientConfig, localCache);
            return connector;
        }

        [Fact]
        public void ConnectsThroughInit()
        {
            var connector = Connect();
            Assert.True(FrameLoop.RunUntil(() => connector.State.Value == ConnectionState.DatabaseSelected, 10));
        }

        public override void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            server.Dispose();
            base.Dispose();
        }
    }
}
