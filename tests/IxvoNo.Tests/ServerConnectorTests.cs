/*
 * Tests the server connector against a local StandInServer through the helpers of ServerTestBase:
 * Connect wires the connector, and Reach and Settle run frames until a connection state or a
 * promise outcome appears. The tests cover reaching DatabaseSelected, ping traffic, reconnecting
 * after the server is disposed and rebuilt, the WebSocket path for a Mac build, login, relogin
 * with a token and logout. One test queues messages while no server listens and checks that they
 * reach the server's state after a login. Another checks the packet counters, the busy flag and
 * the text that the debug overlay draws.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxvoNo.API.Messages;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using IxvoNo.Server;
using IxvoNo.ServerConnector;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class ServerConnectorTests : ServerTestBase
    {
        [Fact]
        public void ConnectsPingsAndReconnectsWhenTheServerIsBack()
        {
            // A 0.2 second ping interval makes three received packets come well inside the limit
            // of 10 that RunUntil is given.
            Connect(secondsBetweenPings: 0.2f);
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            var traffic = root.GetComponent<TrafficMonitor>();
            Assert.True(FrameLoop.RunUntil(() => traffic.PacketsReceived.Value >= 3, 10));

            // The server is disposed and rebuilt from the same State, so the seeded users survive.
            // It starts again on the same port the connector was configured with, so the connector
            // gets back to DatabaseSelected without another Connect.
            server.Dispose();
            Assert.True(Reach(ConnectionState.None));
            server = new StandInServer(server.State);
            server.Start(port);
            Assert.True(Reach(ConnectionState.DatabaseSelected));
        }

        [Fact]
        public void ConnectsThroughAWebSocketWhenTheMacBuildAsksForIt()
        {
            // The platform variable and the useWebSocketInMacBuild flag together select the
            // WebSocket transport. Both are reset in finally so that later tests start without
            // them.
            Environment.SetEnvironmentVariable("IXVONO_PLATFORM", "OSXPlayer");
            Resources.Load<ClientConfig>("ClientConfig").GetServerConfig().useWebSocketInMacBuild = true;
            try
            {
                Connect();
                Assert.True(Reach(ConnectionState.DatabaseSelected));
                // The SocketWeb component on the root shows which transport the connector chose.
                Assert.NotNull(root.GetComponent<SocketWeb>());
                // A non-empty token shows that a request and its reply crossed that transport.
                Assert.False(string.IsNullOrEmpty(Settle(connector.API.Login(AdminEMail, AdminPassword), out _).token));
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXVONO_PLATFORM", null);
                Resources.Load<ClientConfig>("ClientConfig").GetServerConfig().useWebSocketInMacBuild = false;
            }
        }

        [Fact]
        public void LogsInWithEMailAndPasswordOnly()
        {
            Connect();
            Assert.True(Reach(ConnectionState.DatabaseSelected));

            // Each bad input fails with its own exception type: a wrong password gives
            // NotFoundException, and an empty e-mail or password gives the matching empty-field
            // exception.
            Settle(connector.API.Login(AdminEMail, "wrong"), out var error);
            Assert.IsType<NotFoundException>(error);
            Settle(connector.API.Login("", AdminPassword), out error);
            Assert.IsType<ErrorEmptyEmailException>(error);
            Settle(connector.API.Login(AdminEMail, ""), out error);
            Assert.IsType<ErrorEmptyUserPasswordException>(error);
            // Failed logins leave the state at DatabaseSelected; the successful login below moves
            // it to New.
            Assert.Equal(ConnectionState.DatabaseSelected, connector.State.Value);

            var result = Settle(connector.API.Login(AdminEMail, AdminPassword), out error);
            Assert.Null(error);
            var admin = server.State.FindUserByEMail(AdminEMail);
            Assert.Equal((admin.id, admin.teamId), (result.userId, result.teamId));
            Assert.False(string.IsNullOrEmpty(result.token));
            Assert.Equal(ConnectionState.New, connector.State.Value);
        }

        [Fact]
        public void LogsInAgainWithTheTokenAfterAReconnectAndLogsOut()
        {
            Connect(secondsBetweenPings: 0.2f);
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            var token = Settle(connector.API.Login(AdminEMail, AdminPassword), out _).token;

            server.Dispose();
            Assert.True(Reach(ConnectionState.None));
            server = new StandInServer(server.State);
            server.Start(port);
            Assert.True(Reach(ConnectionState.DatabaseSelected));

            // Relogin takes the token from the earlier login in place of the password; a token the
            // server does not know fails with NotFoundException.
            Settle(connector.API.Relogin(AdminEMail, "not-the-token"), out var error);
            Assert.IsType<NotFoundException>(error);
            var result = Settle(connector.API.Relogin(AdminEMail, token), out error);
            Assert.Null(error);
            Assert.Equal(server.State.FindUserByEMail(AdminEMail).id, result.userId);
            Assert.Equal(ConnectionState.New, connector.State.Value);

            // Logout settles without an error and returns the state to DatabaseSelected.
            Assert.Null(Settle(connector.API.Logout()));
            Assert.Equal(ConnectionState.DatabaseSelected, connector.State.Value);
        }

        [Fact]
        public void DeferredMessagesWaitOfflineAndAreSentOnceLoggedIn()
        {
            // With serverUp false nothing listens on the port, so the connector stays at None
            // while the five calls below are made.
            Connect(serverUp: false);
            Assert.True(Reach(ConnectionState.None));
            var clientId = Guid.NewGuid();
            var documentId = Guid.NewGuid();
            var revisionId = Guid.NewGuid();
            var imageId = Guid.NewGuid();
            var revision = new DocumentRevisionInfo(revisionId, Guid.NewGuid(), new RevisionData { name = "Kitchen", description = "first", products = new ProductData[0] }, true);

            var sent = new[]
            {
                connector.API.AddClient(new ClientCreationKit { id = clientId, name = "Client", contactName = "C", contactInfo = "c@x" }),
                connector.API.AddDocument(clientId, documentId),
                connector.API.SaveDocumentRevision(documentId, revision),
                connector.API.PostImage(Image.Create(imageId, "logo.png", "logo", new byte[] { 1, 2, 3 })),
                connector.API.SendSystemLog(new SystemLogMail(SystemLogMail.LogTypes.UserReport, "Ada", AdminEMail, "bug", "dev@x", "text", new[] { FileWrapper.FromFileName("log.txt", new byte[] { 9 }) })),
            };
            // Each offline call still settles without an error; the five messages wait in the
            // DeferredSender's transmit queue.
            Assert.All(sent, promise => Assert.Null(Settle(promise)));
            Assert.True(connector.HasDeferredData.Value);
            Assert.Equal(5, root.GetComponent<DeferredSender>().TransmitQueue.Value);

            server.Start(port);
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            // No image has arrived yet, although the connector is connected again: the queue is
            // drained only after the login below.
            Assert.Empty(server.State.images);
            Settle(connector.API.Login(AdminEMail, AdminPassword), out _);
            Assert.True(FrameLoop.RunUntil(() => !connector.HasDeferredData.Value, 10));

            Assert.Equal("Client", server.State.clients[clientId].name);
            Assert.Equal(new[] { revisionId }, server.State.documents[documentId].revisionIds);
            Assert.Equal("Kitchen", server.State.revisions[revisionId].name);
            Assert.Equal(new byte[] { 1, 2, 3 }, server.State.images[imageId].body);
            // The report's subject "bug" arrives with the bug-report prefix, and its single
            // attachment keeps its file name.
            Assert.Equal(("[IxvoNo User Bug Report] bug", "log.txt"), (server.State.mails.Single().subject, server.State.mails.Single().attachments.Single().name));
        }

        [Fact]
        public void TrafficCountsAndTheDebuggerFollowTheTraffic()
        {
            Connect();
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            var traffic = root.GetComponent<TrafficMonitor>();
            var sentBefore = traffic.PacketsSent.Value;
            // With no request pending, SyncProgress is expected to be exactly 1.
            Assert.True(connector.APIMonitor.SyncProgress.Value == 1f);

            bool busyWhileWaiting = false;
            var login = connector.API.Login(AdminEMail, AdminPassword);
            // IsBusy is read right after Login is called and before Settle runs a frame, so it
            // captures the request while it is still in flight.
            busyWhileWaiting = connector.APIMonitor.IsBusy.Value;
            Settle(login, out _);
            Assert.True(busyWhileWaiting);
            Assert.False(connector.APIMonitor.IsBusy.Value);
            // The login costs exactly one sent packet, and the sent and received counts match once
            // its reply arrives.
            Assert.Equal(sentBefore + 1, traffic.PacketsSent.Value);
            Assert.Equal(traffic.PacketsSent.Value, traffic.PacketsReceived.Value);

            // One frame draws the overlay that Connect turned on through TestTools; it must show
            // the New state and no waiting requests.
            FrameLoop.RunFrame();
            var view = Assert.Single(GUI.DrawnBoxes);
            Assert.Contains($"state: {ConnectionState.New}", view);
            Assert.Contains("requests waiting: 0", view);
        }

    }
}
