// The op codes that the stand-in server serves, each reading its request as the program's message writes it
// and writing its answer as the message reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Stream;

namespace IxvoNo.Server
{
    public partial class Handlers
    {
        public const ushort ProtocolVersion = 1326;

        private delegate void Handler(Session session, Packet request, Packet reply);

        private readonly ServerState state;
        private readonly Dictionary<ClientOpCode, (Handler handler, bool needsLogin)> handlers;

        public Handlers(ServerState state)
        {
            this.state = state;
            handlers = new Dictionary<ClientOpCode, (Handler, bool)>
            {
                [ClientOpCode.INIT_2] = (Init, false),
                [ClientOpCode.PING] = (Ping, false),
                [ClientOpCode.PING_SR] = (PingRenderer, false),
                [ClientOpCode.LOGIN] = (Login, false),
                [ClientOpCode.RELOGIN] = (Relogin, false),
                [ClientOpCode.LOGOUT] = (Logout, true),
                [ClientOpCode.REGISTER_NEW_CLIENT] = (RegisterClient, false),
                [ClientOpCode.CREATE_NEW_DOCUMENT] = (CreateDocument, true),
                [ClientOpCode.POST_DOCUMENT_BYTES] = (PostDocumentBytes, true),
                [ClientOpCode.POST_IMAGE_BYTES] = (PostImageBytes, true),
                [ClientOpCode.OPCODE_SEND_SYSTEM_LOG] = (SendSystemLog, false),
                [ClientOpCode.RESET_PASSWORD] = (ResetPassword, false),
                [ClientOpCode.RESET_PASSWORD_CONFIRM] = (ResetPasswordConfirm, false),
            };
            AddTeamsAndUsers();
            AddDocumentsImagesAndFiles();
            AddCatalogueMessagesAndMails();
        }

        /// <summary>The framed answer to one request.</summary>
        public byte[] Answer(Session session, Packet request)
        {
            var reply = new Packet(request.opCode).WriteByte((byte)ServerError.ERROR_NONE);
            try
            {
                if (!handlers.TryGetValue(request.opCode, out var entry)) throw new ServerErrorException(ServerError.ERROR_OPCODE_NOT_FOUND);
                if (!session.initialized && request.opCode != ClientOpCode.INIT_2) throw new ServerErrorException(ServerError.ERROR_BAD_DATA);
                if (entry.needsLogin && session.userId == null && session.rendererId == null) throw new ServerErrorException(ServerError.ERROR_MUST_BE_LOGGED);
                entry.handler(session, request, reply);
            }
            catch (ServerErrorException ex)
            {
                reply = new Packet(request.opCode).WriteByte((byte)ex.error);
                ex.writeAfterError?.Invoke(reply);
            }
            catch (Exception ex) when (ex is System.IO.EndOfStreamException || ex is FormatException)
            {
                reply = new Packet(request.opCode).WriteByte((byte)ServerError.ERROR_BAD_DATA);
            }
            Console.WriteLine($"{request.opCode} -> {(ServerError)reply.GetRawContent()[Packet.PacketHeaderSize]}");
            return reply.GetRawContent();
        }

        private void Init(Session session, Packet request, Packet reply)
        {
            var clientVersion = request.ReadUInt16();
            request.ReadByte();
            request.ReadText();
            request.ReadText();
            if (clientVersion != ProtocolVersion)
                throw new ServerErrorException(ServerError.ERROR_BAD_DATA, answer => answer.WriteUInt16(ProtocolVersion));
            session.initialized = true;
            reply.WriteUInt16(ProtocolVersion);
        }

        /// <summary>Whether the user has messages, and whether an external renderer is signed in.</summary>
        private void Ping(Session session, Packet request, Packet reply)
        {
            reply.WriteBoolean(session.userId != null && Inbox(session).Any()).WriteBoolean(state.renderersOnline.Count > 0);
        }

        /// <summary>Whether a render job waits for a renderer.</summary>
        private void PingRenderer(Session session, Packet request, Packet reply)
        {
            request.ReadInt32();
            reply.WriteBoolean(state.rendererJobs.Any(job => !job.taken));
        }

        private void Login(Session session, Packet request, Packet reply)
        {
            var eMail = request.ReadText();
            var password = request.ReadText();
            if (session.userId != null) throw new ServerErrorException(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            if (string.IsNullOrEmpty(eMail)) throw new ServerErrorException(ServerError.EMAIL_CAN_NOT_BE_EMPTY);
            if (string.IsNullOrEmpty(password)) throw new ServerErrorException(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            var user = state.FindUserByEMail(eMail);
            if (user == null || user.password != password) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            if (user.isBlocked) throw new ServerErrorException(ServerError.ERROR_BLOCKED);
            SignIn(session, user, reply);
        }

        private void ResetPassword(Session session, Packet request, Packet reply)
        {
            var mail = new ServerState.Mail { kind = "reset password", recipients = request.ReadText(), sender = request.ReadText(), subject = request.ReadText() };
            var before = request.ReadText();
            var after = request.ReadText();
            if (state.FindUserByEMail(mail.recipients) == null) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            var code = new Random().Next(100000, 1000000).ToString();
            state.resetCodes[mail.recipients] = code;
            mail.bodyText = before + code + after;
            state.mails.Add(mail);
            Console.WriteLine($"mail to {mail.recipients}: {mail.subject}: {mail.bodyText}"); // the code, as the user would read it
        }

        private void ResetPasswordConfirm(Session session, Packet request, Packet reply)
        {
            var eMail = request.ReadText();
            var code = request.ReadText();
            var newPassword = request.ReadText();
            if (session.userId != null) throw new ServerErrorException(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            if (string.IsNullOrEmpty(newPassword)) throw new ServerErrorException(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            var user = state.FindUserByEMail(eMail);
            if (user == null || !state.resetCodes.TryGetValue(eMail, out var expected) || expected != code)
                throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            state.resetCodes.Remove(eMail);
            user.password = newPassword;
            SignIn(session, user, reply);
        }

        private void SignIn(Session session, ServerState.User user, Packet reply)
        {
            var token = Guid.NewGuid().ToString("N");
            state.tokens[token] = user.id;
            session.userId = user.id;
            reply.WriteGuid(user.id).WriteGuid(user.teamId).WriteText(token);
        }

        private void Relogin(Session session, Packet request, Packet reply)
        {
            var eMail = request.ReadText();
            var token = request.ReadText();
            if (session.userId != null) throw new ServerErrorException(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            var user = state.FindUserByEMail(eMail);
            if (user == null || token == null || !state.tokens.TryGetValue(token, out var tokenUser) || tokenUser != user.id)
                throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            if (user.isBlocked) throw new ServerErrorException(ServerError.ERROR_BLOCKED);
            session.userId = user.id;
            reply.WriteGuid(user.id).WriteGuid(user.teamId);
        }

        private void Logout(Session session, Packet request, Packet reply)
        {
            session.userId = null;
        }

        private void RegisterClient(Session session, Packet request, Packet reply)
        {
            var client = new ServerState.Client
            {
                id = request.ReadGuid(),
                name = request.ReadText(),
                contactName = request.ReadText(),
                contactInfo = request.ReadText(),
                logoId = request.ReadGuid()
            };
            if (state.clients.ContainsKey(client.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            state.clients[client.id] = client;
        }

        private void CreateDocument(Session session, Packet request, Packet reply)
        {
            var documentId = request.ReadGuid();
            var clientId = request.ReadGuid();
            if (state.documents.ContainsKey(documentId)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            if (!state.clients.TryGetValue(clientId, out var client)) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            var now = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            state.documents[documentId] = new ServerState.Document { id = documentId, clientId = clientId, creatorId = session.userId.Value, createdDate = now, lastModifiedDate = now };
            client.documentIds.Add(documentId);
        }

        private void PostDocumentBytes(Session session, Packet request, Packet reply)
        {
            var revision = new ServerState.Revision
            {
                documentId = request.ReadGuid(),
                id = request.ReadGuid(),
                authorId = request.ReadGuid(),
                name = request.ReadText(),
                description = request.ReadText(),
                json = request.ReadText()
            };
            if (state.revisions.ContainsKey(revision.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            if (!state.documents.TryGetValue(revision.documentId, out var document)) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            state.revisions[revision.id] = revision;
            document.revisionIds.Add(revision.id);
            document.lastModifiedDate = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private void PostImageBytes(Session session, Packet request, Packet reply)
        {
            var image = new ServerState.Image
            {
                id = request.ReadGuid(),
                fileName = request.ReadText(),
                description = request.ReadText(),
                body = request.ReadBytes()
            };
            if (state.images.ContainsKey(image.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            state.images[image.id] = image;
        }

        private void SendSystemLog(Session session, Packet request, Packet reply)
        {
            var mail = new ServerState.Mail
            {
                kind = "system log",
                sender = request.ReadText(),
                subject = request.ReadText(),
                bodyText = request.ReadText(),
                recipients = request.ReadText()
            };
            foreach (var attachment in request.ReadArray<Attachment>()) mail.attachments.Add((attachment.name, attachment.body));
            state.mails.Add(mail);
        }
    }
}
