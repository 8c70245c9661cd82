// The stand-in server's categories, products, messages, translations, mails and external renderer jobs.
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
        private void AddCatalogueMessagesAndMails()
        {
            On(ClientOpCode.GET_CATEGORIES_GLOBAL, (request, reply) => reply.WriteArray(state.globalCategories.Select(ToWire).ToArray()), false);
            On(ClientOpCode.GET_CATEGORIES_TEAM, (request, reply) => reply.WriteArray(TeamCategories(request.ReadGuid()).Select(ToWire).ToArray()), false);
            On(ClientOpCode.OPCODE_ADD_CATEGORY_GLOBAL, (request, reply) => AddCategory(state.globalCategories, request.Read<Category>()));
            On(ClientOpCode.OPCODE_ADD_CATEGORY_TEAM, (request, reply) => AddCategory(TeamCategories(request.ReadGuid()), request.Read<Category>()));
            On(ClientOpCode.EDIT_CATEGORY, (request, reply) =>
            {
                var edited = request.Read<Category>();
                var category = AllCategories().FirstOrDefault(c => c.id == edited.id) ?? throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                (category.name, category.order, category.products) = (edited.name, edited.order, edited.products.ToList());
            });
            On(ClientOpCode.DELETE_CATEGORY, (request, reply) =>
            {
                var id = request.ReadGuid();
                if (state.globalCategories.RemoveAll(c => c.id == id) + state.teamCategories.Values.Sum(list => list.RemoveAll(c => c.id == id)) == 0)
                    throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            });

            On(ClientOpCode.GET_PRODUCTS, (request, reply) => reply.WriteArray(state.products.Values.Select(p => new Product { id = p.id, name = p.name }).ToArray()), false);
            On(ClientOpCode.OPCODE_ADD_PRODUCT, (request, reply) =>
            {
                var product = request.Read<Product>();
                if (state.products.ContainsKey(product.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
                state.products[product.id] = new ServerState.Product { id = product.id, name = product.name };
            });
            On(ClientOpCode.EDIT_PRODUCT, (request, reply) =>
            {
                var product = request.Read<Product>();
                (state.products.TryGetValue(product.id, out var stored) ? stored : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND)).name = product.name;
            });
            On(ClientOpCode.DELETE_PRODUCT, (request, reply) =>
            {
                if (!state.products.Remove(request.ReadGuid())) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            });

            On(ClientOpCode.GET_MESSAGES_LIST, (session, request, reply) => reply.WriteGuidArray(Inbox(session).Select(m => m.id).ToArray()));
            On(ClientOpCode.GET_MESSAGE, (session, request, reply) =>
            {
                var id = request.ReadGuid();
                var message = Inbox(session).FirstOrDefault(m => m.id == id) ?? throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                reply.WriteGuid(message.id).WriteGuid(message.senderId).WriteText(message.text);
            });
            On(ClientOpCode.OPCODE_SEND_MESSAGE, (session, request, reply) =>
            {
                var message = new ServerState.Message { id = request.ReadGuid(), senderId = session.userId.Value, recipients = request.ReadGuidArray().ToList(), text = request.ReadText() };
                if (state.messages.ContainsKey(message.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
                state.messages[message.id] = message;
            });
            On(ClientOpCode.DELETE_MESSAGE, (session, request, reply) =>
            {
                var id = request.ReadGuid();
                var message = Inbox(session).FirstOrDefault(m => m.id == id) ?? throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                message.recipients.Remove(session.userId.Value);
            });

            On(ClientOpCode.GET_LANGUAGE_PACKS, (request, reply) =>
            {
                reply.WriteUInt32((uint)state.translations.Count);
                foreach (var packId in state.translations.Keys) reply.WriteText(packId);
            }, false);
            On(ClientOpCode.GET_TRANSLATIONS, (request, reply) => WritePairs(reply, Translations(request.ReadText())), false);
            On(ClientOpCode.OPCODE_SET_TRANSLATION, (request, reply) =>
            {
                var packId = request.ReadText();
                if (!state.translations.ContainsKey(packId)) state.translations[packId] = new Dictionary<string, string>();
                state.translations[packId][request.ReadText()] = request.ReadText();
            });
            On(ClientOpCode.DELETE_TRANSLATION, (request, reply) =>
            {
                if (!Translations(request.ReadText()).Remove(request.ReadText())) throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
            });

            On(ClientOpCode.OPCODE_SEND_SCREENSHOT_SR, (request, reply) =>
            {
                var mail = new ServerState.Mail { kind = "screenshot", sender = request.ReadText(), subject = request.ReadText(), bodyText = request.ReadText() };
                var image = request.Read<Attachment>();
                mail.attachments.Add((image.name, image.body));
                RecordMail(mail, request.ReadBoolean(), request.ReadText());
            });
            On(ClientOpCode.OPCODE_SEND_SUMMARY_REPORT_SR_2, ReadSummaryReport);

            On(ClientOpCode.EXTERNAL_RENDERER_LOGIN, (session, request, reply) =>
            {
                if (session.userId != null || session.rendererId != null) throw new ServerErrorException(ServerError.ERROR_MUST_NOT_BE_LOGGED);
                session.rendererId = request.ReadText();
                state.renderersOnline.Add(session.rendererId);
            }, false);
            On(ClientOpCode.EXTERNAL_RENDERER_JOB_REQUEST, (request, reply) =>
            {
                var job = state.rendererJobs.FirstOrDefault(j => !j.taken) ?? throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                job.taken = true;
                reply.WriteGuid(job.id).WriteText(job.json);
            });
            On(ClientOpCode.EXTERNAL_RENDERER_JOB_RESPONSE, (request, reply) =>
            {
                var id = request.ReadGuid();
                var job = state.rendererJobs.FirstOrDefault(j => j.id == id && j.taken && !j.done) ?? throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);
                var fileExists = request.ReadBoolean();
                var name = request.ReadText();
                var body = request.ReadBytes();
                if (fileExists) job.mail.attachments.Add((name, body));
                job.done = true;
            });
        }

        private static Category ToWire(ServerState.Category category) =>
            new Category { id = category.id, name = category.name, order = category.order, products = category.products.ToArray() };

        private List<ServerState.Category> TeamCategories(Guid teamId)
        {
            Team(teamId);
            if (!state.teamCategories.TryGetValue(teamId, out var list)) state.teamCategories[teamId] = list = new List<ServerState.Category>();
            return list;
        }

        private IEnumerable<ServerState.Category> AllCategories() => state.globalCategories.Concat(state.teamCategories.Values.SelectMany(list => list));

        private void AddCategory(List<ServerState.Category> list, Category category)
        {
            if (AllCategories().Any(c => c.id == category.id)) throw new ServerErrorException(ServerError.ERROR_ALREADY_EXISTS);
            list.Add(new ServerState.Category { id = category.id, name = category.name, order = category.order, products = category.products.ToList() });
        }

        private IEnumerable<ServerState.Message> Inbox(Session session) => state.messages.Values.Where(m => m.recipients.Contains(session.userId.Value));

        private Dictionary<string, string> Translations(string packId) =>
            state.translations.TryGetValue(packId ?? "", out var pack) ? pack : throw new ServerErrorException(ServerError.ERROR_NOT_FOUND);

        /// <summary>Records a mail; one that asks for the external renderer waits for the renderer's image as a job.</summary>
        private void RecordMail(ServerState.Mail mail, bool useExternalRenderer, string externalRendererData)
        {
            state.mails.Add(mail);
            if (useExternalRenderer) state.rendererJobs.Add(new ServerState.RendererJob { id = Guid.NewGuid(), json = externalRendererData, mail = mail });
        }

        private void ReadSummaryReport(Session session, Packet request, Packet reply)
        {
            var mail = new ServerState.Mail { kind = "summary report", sender = request.ReadText(), recipients = request.ReadText(), subject = request.ReadText(), bodyText = request.ReadText() };
            request.ReadBoolean();
            request.ReadBoolean();
            request.ReadBoolean();
            var documentName = request.ReadText();
            mail.attachments.Add(("team logo", request.Read<AttachmentNoName>().body));
            request.ReadText();
            request.ReadText();
            request.ReadBoolean();
            foreach (var image in request.ReadArray<AttachmentNoName>()) mail.attachments.Add((documentName, image.body));
            mail.parts = request.ReadArray<SummaryReportPartInfo>().Select(part => (part.partConfig.GetAsPartConfig().name, (int)part.quantity)).ToList();
            request.ReadText();
            RecordMail(mail, request.ReadBoolean(), request.ReadText());
        }
    }
}
