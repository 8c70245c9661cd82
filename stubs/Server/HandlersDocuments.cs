// The stand-in server's documents with their ordered revisions (the last is the latest), images and files.
using System;
using System.Linq;
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.Common.Stream;

namespace IxvoNo.Server
{
    public partial class Handlers
    {
        private void AddDocumentsImagesAndFiles()
        {
            On(ClientOpCode.GET_MY_DOCUMENTS, GetMyDocuments);
            On(ClientOpCode.GET_DOCUMENT_2, GetDocument);
            On(ClientOpCode.GET_DOCUMENT_REVISION, (request, reply) =>
            {
                var revision = state.revisions.TryGetValue(request.ReadGuid(), out var found) ? found : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                reply.WriteGuid(revision.id).WriteGuid(revision.authorId).WriteText(revision.json);
            });
            On(ClientOpCode.DELETE_DOCUMENT, (request, reply) =>
            {
                var document = Document(request.ReadGuid());
                state.documents.Remove(document.id);
                if (state.clients.TryGetValue(document.clientId, out var client)) client.documentIds.Remove(document.id);
            });
            On(ClientOpCode.GET_IMAGE_BYTES, (request, reply) =>
            {
                var image = state.images.TryGetValue(request.ReadGuid(), out var found) ? found : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                reply.WriteGuid(image.id).WriteText(image.fileName).WriteText(image.description).WriteBytes(image.body);
            });
            On(ClientOpCode.GET_FILE, (request, reply) =>
            {
                var path = request.ReadText();
                reply.WriteText(path).WriteBytes(state.files.TryGetValue(path, out var body) ? body : throw new ServerErrorException(ServerError.ERROR_FILE_NOT_FOUND));
            });
        }

        private ServerState.Document Document(Guid id) => state.documents.TryGetValue(id, out var document) ? document : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);

        /// <summary>The user's own documents (created or revised by the user), or with the team scope those of the team's clients.</summary>
        private void GetMyDocuments(Session session, Packet request, Packet reply)
        {
            var teamScope = request.ReadBoolean();
            var user = state.users[session.userId.Value];
            var documents = state.documents.Values.Where(document => teamScope
                ? state.teams.TryGetValue(user.teamId, out var team) && team.clientIds.Contains(document.clientId)
                : document.creatorId == user.id || document.revisionIds.Any(id => state.revisions[id].authorId == user.id));
            reply.WriteArray(documents.Select(document => DocumentShortOf(document, session)).ToArray());
        }

        /// <summary>Read by GET_DOCUMENT_2 in the order of DocumentInfo_OLD's constructor: id, short id, revisions, template, hidden, mine, share key.</summary>
        private void GetDocument(Session session, Packet request, Packet reply)
        {
            var document = Document(request.ReadGuid());
            var summary = DocumentShortOf(document, session);
            reply.WriteGuid(document.id).WriteText(summary.name).WriteGuidArray(document.revisionIds.ToArray())
                .WriteBoolean(false).WriteBoolean(false).WriteBoolean(summary.hasMyRevisions).WriteBoolean(false);
        }
    }
}
