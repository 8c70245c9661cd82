/*
 * Runs team, user and client operations through the Data layer after signing in as the seeded
 * admin. The results are checked both through Data's Get, GetList and TryGetCached calls and
 * directly in server.State. The team test also records the OnCreated, OnChanged and OnDeleted
 * events to show that the cache and the events follow each change. Invalid input is expected to
 * come back as a typed exception on the returned promise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class TeamsUsersClientsTests : ServerTestBase
    {
        private void SignIn()
        {
            // Start adds Data and Profile, which this login needs; Connect alone would not add
            // them.
            Start();
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            // The admin logs in through Profile.Authentication rather than the raw connector API.
            Assert.Null(Settle(profile.Authentication.Login(AdminEMail, AdminPassword, false)));
        }

        private UserCreationKit NewUser(string name, Guid teamId) => new UserCreationKit
        {
            id = Guid.NewGuid(), displayName = name, eMail = name.ToLowerInvariant() + "@ixvono.test", password = "pw-" + name, teamId = teamId
        };

        [Fact]
        public void TeamsAreListedCreatedEditedMergedAndDeleted()
        {
            SignIn();
            var created = new List<string>();
            var changed = new List<string>();
            var deleted = new List<GuidSerializable>();
            data.Teams.OnCreated += t => created.Add(t.name);
            data.Teams.OnChanged += t => changed.Add(t.name);
            data.Teams.OnDeleted += deleted.Add;

            var sales = new TeamCreationKit { id = Guid.NewGuid(), name = "Sales", ownerId = profile.CurrentUserInfo.Value.id };
            var support = new TeamCreationKit { id = Guid.NewGuid(), name = "Support" };
            Assert.Null(Settle(data.Teams.Add(sales)));
            Assert.Null(Settle(data.Teams.Add(support)));
            // The empty name is rejected and raises no OnCreated event, so created holds just the
            // two valid teams.
            Assert.IsType<ErrorEmptyTeamNameException>(Settle(data.Teams.Add(new TeamCreationKit { id = Guid.NewGuid(), name = "" })));
            Assert.Equal(new[] { "Sales", "Support" }, created);

            var list = Settle(data.Teams.GetList(true), out _);
            // The seeded "IxvoNo Demo Team" is listed as well; the names are sorted because the
            // test does not depend on the list order.
            Assert.Equal(new[] { "IxvoNo Demo Team", "Sales", "Support" }, list.teams.Select(t => t.name).OrderBy(n => n));
            // After GetList, TryGetCached finds the team without another request.
            Assert.True(data.Teams.TryGetCached(sales.id, out TeamsList.TeamShortInfo cachedShort));
            Assert.Equal("Sales", cachedShort.name);

            Assert.Null(Settle(data.Teams.Edit(new TeamEditingKit { id = sales.id, name = "Sales EU", showDocuments = true })));
            Assert.Equal("Sales EU", Settle(data.Teams.Get(sales.id, true), out _).name);
            Assert.Contains("Sales EU", changed);
            // After Edit, the cached short info carries the new name too.
            Assert.True(data.Teams.TryGetCached(sales.id, out cachedShort));
            Assert.Equal("Sales EU", cachedShort.name);

            var ann = NewUser("Ann", support.id);
            Assert.Null(Settle(data.Users.Add(ann, true)));
            var clientId = Guid.NewGuid();
            Assert.Null(Settle(data.Clients.Add(new ClientCreationKit { id = clientId, name = "Shop" })));
            Assert.Null(Settle(data.Teams.AddClient(support.id, clientId, false)));
            Assert.Null(Settle(data.Teams.AddUser(sales.id, new TeamInfo.Teammate { userId = ann.id, name = ann.displayName, eMail = ann.eMail })));
            Assert.Equal(new[] { "Ann" }, Settle(data.Teams.Get(sales.id, true), out _).teammates.Select(t => t.name));
            Assert.Null(Settle(data.Teams.RemoveUser(sales.id, ann.id)));
            Assert.Empty(Settle(data.Teams.Get(sales.id, true), out _).teammates);
            // Ann ends up in Support, so the merge below has a teammate to move.
            Assert.Null(Settle(data.Teams.AddUser(support.id, new TeamInfo.Teammate { userId = ann.id, name = ann.displayName, eMail = ann.eMail })));

            // Merging keeps Sales: it takes Support's teammate and client, while Support is
            // deleted, raising OnDeleted, and then cannot be found.
            Assert.Null(Settle(data.Teams.MergeTeams(sales.id, support.id)));
            var merged = Settle(data.Teams.Get(sales.id, true), out _);
            Assert.Equal(new[] { ann.id }, merged.teammates.Select(t => (Guid)t.userId));
            Assert.Contains((GuidSerializable)clientId, merged.clientIds);
            // After the merge, Ann is expected to have the Admin access level.
            Assert.Equal(AccessLevel.Admin, Settle(data.Users.Get(ann.id, true), out _).accessLevel);
            Assert.Contains((GuidSerializable)support.id, deleted);
            Settle(data.Teams.Get(support.id, true), out var error);
            Assert.IsType<NotFoundException>(error);

            Assert.Null(Settle(data.Teams.SetMetaData(sales.id, TeamMetaDataKey.SummaryReportConfig, "{}")));
            Assert.Equal("{}", Settle(data.Teams.GetMetaData(sales.id, TeamMetaDataKey.SummaryReportConfig), out _));
            Assert.Null(Settle(data.Teams.DeleteMetaData(sales.id, TeamMetaDataKey.SummaryReportConfig)));
            // The server keys team metadata by the name of the enum value.
            Assert.False(server.State.teams[sales.id].metaData.ContainsKey("SummaryReportConfig"));

            Assert.Null(Settle(data.Teams.Delete(sales.id)));
            Assert.DoesNotContain(Settle(data.Teams.GetList(false), out _).teams, t => t.id == sales.id);
        }

        [Fact]
        public void UsersAreListedCreatedEditedAndDeleted()
        {
            SignIn();
            var teamId = profile.CurrentTeamInfo.Value.id;
            var changed = new List<UserInfo>();
            data.Users.OnChanged += changed.Add;
            var bob = NewUser("Bob", teamId);
            Assert.Null(Settle(data.Users.Add(bob, true)));
            // A second "Bob" reuses the same e-mail and is rejected as a duplicate.
            Assert.IsType<ErrorUserNameOrEmailAlreadyExistsException>(Settle(data.Users.Add(NewUser("Bob", teamId), true)));
            // "x" has no valid e-mail form.
            Assert.IsType<ErrorInvalidEmailFormatException>(Settle(data.Users.Add(new UserCreationKit { id = Guid.NewGuid(), displayName = "X", eMail = "x", password = "p" }, true)));

            var list = Settle(data.Users.GetList(true), out _);
            Assert.Contains(list.users, u => u.eMail == bob.eMail);
            Assert.True(data.Users.TryGetCached(bob.id, out UsersList.UserShortInfo cached));
            Assert.Equal("Bob", cached.name);

            Assert.Null(Settle(data.Users.Edit(new UserEditingKit { id = bob.id, displayName = "Robert", eMail = bob.eMail, passwordChanged = true, newPassword = "pw-2" }, true)));
            Assert.Null(Settle(data.Users.SetAccessLevel(bob.id, AccessLevel.Admin)));
            Assert.Null(Settle(data.Users.SetLock(bob.id, true)));
            var avatarId = Guid.NewGuid();
            Assert.Null(Settle(data.Users.SetAvatar(bob.id, avatarId)));
            Assert.Null(Settle(data.Users.SetLanguage(bob.id, Language.Any)));
            // This call follows the Edit that set pw-2, so the server's stored password ends as
            // pw-3.
            Assert.Null(Settle(data.Users.SetPassword(bob.id, "pw-3")));

            var full = Settle(data.Users.Get(bob.id, true), out _);
            Assert.Equal(("Robert", AccessLevel.Admin, true, Language.Any, avatarId, (Guid)teamId), (full.displayName, full.accessLevel, full.isBlocked, full.language, (Guid)full.avatarId, (Guid)full.teamId));
            // GetLight returns only part of the user; the name and the lock flag are checked here.
            var light = Settle(data.Users.GetLight(bob.id, true), out _);
            Assert.Equal(("Robert", true), (light.displayName, light.isBlocked));
            Assert.Equal("pw-3", server.State.users[bob.id].password);
            Assert.Contains(changed, u => u.displayName == "Robert");

            Assert.Null(Settle(data.Users.SetMetaData(bob.id, UserMetaDataKey.RegionCode, "EU")));
            Assert.Equal("EU", Settle(data.Users.GetMetaData(bob.id, UserMetaDataKey.RegionCode), out _));
            Assert.Null(Settle(data.Users.DeleteMetaData(bob.id, UserMetaDataKey.RegionCode)));
            // The RegionCode entry was the user's only metadata, so deleting it leaves the store
            // empty.
            Assert.Empty(server.State.users[bob.id].metaData);

            Assert.Null(Settle(data.Users.Delete(bob.id)));
            Assert.DoesNotContain(Settle(data.Users.GetList(false), out _).users, u => u.id == bob.id);
            Settle(data.Users.Get(bob.id, true), out var error);
            Assert.IsType<NotFoundException>(error);
        }

        [Fact]
        public void ClientsAreRegisteredAndListTheirDocuments()
        {
            SignIn();
            var clientId = Guid.NewGuid();
            var documentId = Guid.NewGuid();
            Assert.Null(Settle(data.Clients.Add(new ClientCreationKit { id = clientId, name = "Shop", contactName = "Eve", contactInfo = "eve@shop" })));
            Assert.Null(Settle(data.Teams.AddClient(profile.CurrentTeamInfo.Value.id, clientId, false)));
            Assert.Null(Settle(data.Documents.Create(clientId, documentId)));
            // The test waits until server.State holds the document instead of relying on the
            // Create promise alone.
            Assert.True(FrameLoop.RunUntil(() => server.State.documents.ContainsKey(documentId), 10));

            var team = Settle(data.Teams.Get(profile.CurrentTeamInfo.Value.id, true), out _);
            Assert.Contains((GuidSerializable)clientId, team.clientIds);
            var client = Settle(data.Clients.Get(clientId, true), out _);
            Assert.Equal(("Shop", "Eve"), (client.name, client.contactName));
            // The client lists exactly the one document created for it.
            Assert.Equal(new[] { documentId }, client.documents.Select(d => (Guid)d.id));
            Assert.True(data.Clients.TryGetCached(clientId, out _));
        }
    }
}
