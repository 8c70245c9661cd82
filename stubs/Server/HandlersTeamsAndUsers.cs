// The stand-in server's teams, users, clients, metadata and settings.
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Stream;
using KeyValuePair = IxvoNo.API.Types.KeyValuePair;

namespace IxvoNo.Server
{
    public partial class Handlers
    {
        private void AddTeamsAndUsers()
        {
            On(ClientOpCode.GET_ALL_TEAMS, GetTeams);
            On(ClientOpCode.GET_TEAM_BY_ID_SR, GetTeam);
            On(ClientOpCode.OPCODE_ADD_TEAM_SR, AddTeam, false);
            On(ClientOpCode.SAVE_TEAM_SR, EditTeam);
            On(ClientOpCode.DELETE_TEAM, DeleteTeam);
            On(ClientOpCode.ADMIN_SET_USER_TEAM, SetUserTeam);
            On(ClientOpCode.ADMIN_REMOVE_USER_FROM_TEAM, RemoveUserFromTeam);
            On(ClientOpCode.OPCODE_ADD_CLIENT_TO_TEAM, AddClientToTeam);
            On(ClientOpCode.ADMIN_SET_CLIENT_TEAM, SetClientTeam);
            On(ClientOpCode.GET_TEAM_META_DATA_ALL, (request, reply) => WritePairs(reply, Team(request.ReadGuid()).metaData));
            On(ClientOpCode.OPCODE_SET_TEAM_META_DATA, (request, reply) => Team(request.ReadGuid()).metaData[request.ReadText()] = request.ReadText());
            On(ClientOpCode.DELETE_TEAM_META_DATA, (request, reply) => Team(request.ReadGuid()).metaData.Remove(request.ReadText()));

            On(ClientOpCode.ADMIN_GET_USERS, GetUsers);
            On(ClientOpCode.ADMIN_GET_USER, (request, reply) => { var user = User(request.ReadGuid()); WriteUser(reply, user).WriteGuid(user.teamId); });
            On(ClientOpCode.GET_USER_INFO, (request, reply) => WriteUser(reply, User(request.ReadGuid())));
            On(ClientOpCode.REGISTER_NEW_USER, AddUser, false);
            On(ClientOpCode.OPCODE_ADMIN_ADD_USER, AddUser);
            On(ClientOpCode.SAVE_USER, EditUser);
            On(ClientOpCode.OPCODE_ADMIN_EDIT_USER, EditUser);
            On(ClientOpCode.ADMIN_SET_USER_ACCESS_LEVEL, (request, reply) => User(request.ReadGuid()).accessLevel = request.ReadByte());
            On(ClientOpCode.ADMIN_LOCK_USER, (request, reply) => User(request.ReadGuid()).isBlocked = request.ReadBoolean());
            On(ClientOpCode.ADMIN_SET_USER_LOGO, (request, reply) => User(request.ReadGuid()).avatarId = request.ReadGuid());
            On(ClientOpCode.ADMIN_SET_USER_PASSWORD, (request, reply) => User(request.ReadGuid()).password = request.ReadText());
            On(ClientOpCode.OPCODE_SAVE_USER_LANGUAGE, (request, reply) => User(request.ReadGuid()).language = request.ReadByte());
            On(ClientOpCode.OPCODE_ADMIN_DELETE_USER, DeleteUser);
            On(ClientOpCode.GET_USER_META_DATA_ALL, (request, reply) => WritePairs(reply, User(request.ReadGuid()).metaData));
            On(ClientOpCode.OPCODE_SET_USER_META_DATA, (request, reply) => User(request.ReadGuid()).metaData[request.ReadText()] = request.ReadText());
            On(ClientOpCode.DELETE_USER_META_DATA, (request, reply) => User(request.ReadGuid()).metaData.Remove(request.ReadText()));

            On(ClientOpCode.GET_CLIENT_2, GetClient);
            On(ClientOpCode.GET_ALL_SETTINGS, (session, request, reply) => WritePairs(reply, session.userId == null ? state.settings : state.users[session.userId.Value].settings), false);
            On(ClientOpCode.OPCODE_SET_SETTING, (session, request, reply) => state.users[session.userId.Value].settings[request.ReadText()] = request.ReadText());
            On(ClientOpCode.DELETE_SETTING, (session, request, reply) => state.users[session.userId.Value].settings.Remove(request.ReadText()));
            On(ClientOpCode.GET_ALL_SHARED_SETTINGS, (request, reply) => WritePairs(reply, state.sharedSettings), false);
            On(ClientOpCode.OPCODE_SET_SHARED_SETTING, (request, reply) => state.sharedSettings[request.ReadText()] = request.ReadText());
            On(ClientOpCode.DELETE_SHARED_SETTING, (request, reply) => state.sharedSettings.Remove(request.ReadText()));
        }

        private void On(ClientOpCode opCode, Handler handler, bool needsLogin = true) => handlers[opCode] = (handler, needsLogin);
        private void On(ClientOpCode opCode, Action<Packet, Packet> handler, bool needsLogin = true) => On(opCode, (session, request, reply) => handler(request, reply), needsLogin);

        private ServerState.Team Team(Guid id) => state.teams.TryGetValue(id, out var team) ? team : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
        private ServerState.User User(Guid id) => state.users.TryGetValue(id, out var user) ? user : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
        private ServerState.Client Client(Guid id) => state.clients.TryGetValue(id, out var client) ? client : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);

        private static void WritePairs(Packet reply, Dictionary<string, string> pairs) =>
            reply.WriteArray(pairs.Select(pair => new KeyValuePair { key = pair.Key, value = pair.Value }).ToArray());

        /// <summary>A user as GET_USER_INFO and ADMIN_GET_USER read one: id, name, e-mail, language, promotion, access level, blocked, avatar.</summary>
        private static Packet WriteUser(Packet reply, ServerState.User user) =>
            reply.WriteGuid(user.id).WriteText(user.displayName).WriteText(user.eMail).WriteByte(user.language)
                .WriteBoolean(user.promotionActivated).WriteByte(user.accessLevel).WriteBoolean(user.isBlocked).WriteGuid(user.avatarId);

        private void GetTeams(Session session, Packet request, Packet reply) =>
            reply.WriteArray(state.teams.Values.Select(team => new TeamShort { id = team.id, name = team.name, isAutoGenerated = team.isAutogenerated, avatarId = team.logoId }).ToArray());

        /// <summary>Read by GET_TEAM_BY_ID_SR in the order of TeamInfo's constructor: id, owner, logo, name, autogenerated, teammates, clients, show documents, renderer.</summary>
        private void GetTeam(Session session, Packet request, Packet reply)
        {
            var team = Team(request.ReadGuid());
            reply.WriteGuid(team.id).WriteGuid(team.ownerId).WriteGuid(team.logoId).WriteText(team.name).WriteBoolean(team.isAutogenerated)
                .WriteArray(state.Members(team.id).Select(user => new Teammate { userId = user.id, eMail = user.eMail, name = user.displayName }).ToArray());
            reply.WriteGuidArray(team.clientIds.ToArray()).WriteBoolean(team.showDocuments).WriteBoolean(team.externalRendererEnabled);
        }

        private void AddTeam(Session session, Packet request, Packet reply)
        {
            var team = new ServerState.Team
            {
                id = request.ReadGuid(), logoId = request.ReadGuid(), name = request.ReadText(), isAutogenerated = request.ReadBoolean(),
                showDocuments = request.ReadBoolean(), externalRendererEnabled = request.ReadBoolean(), ownerId = request.ReadGuid()
            };
            if (string.IsNullOrWhiteSpace(team.name)) throw new ServerErrorException(ServerError.TEAM_NAME_CAN_NOT_BE_EMPTY);
            if (state.teams.ContainsKey(team.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            state.teams[team.id] = team;
        }

        private void EditTeam(Session session, Packet request, Packet reply)
        {
            var team = Team(request.ReadGuid());
            var logoId = request.ReadGuid();
            var name = request.ReadText();
            if (string.IsNullOrWhiteSpace(name)) throw new ServerErrorException(ServerError.TEAM_NAME_CAN_NOT_BE_EMPTY);
            (team.logoId, team.name) = (logoId, name);
            (team.isAutogenerated, team.showDocuments, team.externalRendererEnabled) = (request.ReadBoolean(), request.ReadBoolean(), request.ReadBoolean());
        }

        private void DeleteTeam(Session session, Packet request, Packet reply)
        {
            var team = Team(request.ReadGuid());
            foreach (var member in state.Members(team.id).ToList()) member.teamId = Guid.Empty;
            state.teams.Remove(team.id);
        }

        private void SetUserTeam(Session session, Packet request, Packet reply)
        {
            var user = User(request.ReadGuid());
            user.teamId = Team(request.ReadGuid()).id;
        }

        private void RemoveUserFromTeam(Session session, Packet request, Packet reply)
        {
            var user = User(request.ReadGuid());
            if (user.teamId != Team(request.ReadGuid()).id) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            user.teamId = Guid.Empty;
        }

        private void AddClientToTeam(Session session, Packet request, Packet reply)
        {
            var team = Team(request.ReadGuid());
            var client = Client(request.ReadGuid());
            if (team.clientIds.Contains(client.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            team.clientIds.Add(client.id);
        }

        private void SetClientTeam(Session session, Packet request, Packet reply)
        {
            var client = Client(request.ReadGuid());
            var team = Team(request.ReadGuid());
            foreach (var other in state.teams.Values) other.clientIds.Remove(client.id);
            team.clientIds.Add(client.id);
        }

        private void GetUsers(Session session, Packet request, Packet reply) =>
            reply.WriteArray(state.users.Values.Select(user => new UserShort
            {
                id = user.id, eMail = user.eMail, name = user.displayName, avatarId = user.avatarId,
                isMemberOfAutoGeneratedTeam = state.teams.TryGetValue(user.teamId, out var team) && team.isAutogenerated
            }).ToArray());

        private void AddUser(Session session, Packet request, Packet reply)
        {
            var user = new ServerState.User
            {
                id = request.ReadGuid(), displayName = request.ReadText(), eMail = request.ReadText(), password = request.ReadText(),
                language = request.ReadByte(), avatarId = request.ReadGuid(), teamId = request.ReadGuid()
            };
            CheckUserFields(user.id, user.displayName, user.eMail);
            if (string.IsNullOrEmpty(user.password)) throw new ServerErrorException(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            if (state.users.ContainsKey(user.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            state.users[user.id] = user;
        }

        private void EditUser(Session session, Packet request, Packet reply)
        {
            var user = User(request.ReadGuid());
            var displayName = request.ReadText();
            var eMail = request.ReadText();
            var avatarId = request.ReadGuid();
            var passwordChanged = request.ReadBoolean();
            var newPassword = request.ReadText();
            CheckUserFields(user.id, displayName, eMail);
            if (passwordChanged && string.IsNullOrEmpty(newPassword)) throw new ServerErrorException(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            (user.displayName, user.eMail, user.avatarId) = (displayName, eMail, avatarId);
            if (passwordChanged) user.password = newPassword;
        }

        private void CheckUserFields(Guid userId, string displayName, string eMail)
        {
            if (string.IsNullOrWhiteSpace(displayName)) throw new ServerErrorException(ServerError.DISPLAY_NAME_CAN_NOT_BE_EMPTY);
            if (string.IsNullOrWhiteSpace(eMail)) throw new ServerErrorException(ServerError.EMAIL_CAN_NOT_BE_EMPTY);
            if (!eMail.Contains('@')) throw new ServerErrorException(ServerError.INVALID_EMAIL_FORMAT);
            var sameEMail = state.FindUserByEMail(eMail);
            if (sameEMail != null && sameEMail.id != userId) throw new ServerErrorException(ServerError.ERROR_EMAIL_ALREADY_EXISTS);
        }

        private void DeleteUser(Session session, Packet request, Packet reply)
        {
            var user = User(request.ReadGuid());
            state.users.Remove(user.id);
            foreach (var token in state.tokens.Where(pair => pair.Value == user.id).Select(pair => pair.Key).ToList()) state.tokens.Remove(token);
        }

        /// <summary>Read by GET_CLIENT_2: id, name, contact name, contact info, logo, then the client's documents.</summary>
        private void GetClient(Session session, Packet request, Packet reply)
        {
            var client = Client(request.ReadGuid());
            reply.WriteGuid(client.id).WriteText(client.name).WriteText(client.contactName).WriteText(client.contactInfo).WriteGuid(client.logoId)
                .WriteArray(client.documentIds.Where(state.documents.ContainsKey).Select(id => DocumentShortOf(state.documents[id], session)).ToArray());
        }

        private DocumentShort DocumentShortOf(ServerState.Document document, Session session) => new DocumentShort
        {
            id = document.id,
            createdDate = document.createdDate,
            lastModifiedDate = document.lastModifiedDate,
            name = document.revisionIds.Count > 0 ? state.revisions[document.revisionIds[document.revisionIds.Count - 1]].name : "",
            hasMyRevisions = document.revisionIds.Any(id => state.revisions[id].authorId == session.userId)
        };
    }
}
