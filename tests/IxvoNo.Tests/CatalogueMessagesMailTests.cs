/*
 * Exercises the client's data API against the test server, one area per test: categories,
 * products, settings, inbox messages, language packs and sent mails. Each test signs in as the
 * seeded administrator through SignIn, then checks results in two places: the values and errors
 * the client gets back through Settle, and the server's own records in server.State. A null from
 * Settle counts as success, and the error variant reports failures such as NotFoundException. The
 * last test starts a second connector in external renderer mode, and walks a screenshot job from
 * the first client through that renderer and back into the recorded mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common;
using IxvoNo.Common.Serialization;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class CatalogueMessagesMailTests : ServerTestBase
    {
        /// <summary>
        /// Id of the shelf product in the test catalogue, used as a category's product, a named
        /// product and a mail part.
        /// </summary>
        private static readonly Guid Shelf = Guid.Parse("a1b2c3d4-0001-4000-8000-000000000001");

        /// <summary>
        /// Starts the connector with the given ping interval and waits for
        /// ConnectionState.DatabaseSelected, because logging in needs that state. It then logs in
        /// as the administrator. Every test calls this first, since TeamId and the data API depend
        /// on the login.
        /// </summary>
        private void SignIn(float secondsBetweenPings = 10)
        {
            Start(secondsBetweenPings);
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            Assert.Null(Settle(profile.Authentication.Login(AdminEMail, AdminPassword, false)));
        }

        /// <summary>
        /// Reads the current team from the profile, so it only has a value after SignIn.
        /// </summary>
        private Guid TeamId => profile.CurrentTeamInfo.Value.id;

        [Fact]
        public void CategoriesGlobalAndOfTheTeamAreListedAddedEditedAndDeleted()
        {
            SignIn();
            // Expects the two seeded global categories, in this order.
            Assert.Equal(new[] { "Furniture", "Signs" }, Settle(data.Categories.GetGlobal(), out _).categories.Select(category => category.name));
            // With no team categories yet, the team's active list comes from the global ones.
            Assert.Equal(CategoriesList.Origin.GLOBAL, Settle(data.Categories.GetActive(TeamId), out _).origin);

            var lamps = new CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "Lamps", order = 2, products = new GuidSerializable[] { Shelf } };
            Assert.Null(Settle(data.Categories.AddTeam(TeamId, lamps)));
            var team = Settle(data.Categories.GetTeam(TeamId), out _);
            Assert.Equal((CategoriesList.Origin.TEAM, "Lamps"), (team.origin, team.categories.Single().name));
            // Once the team has a category of its own, its active list switches to TEAM.
            Assert.Equal(CategoriesList.Origin.TEAM, Settle(data.Categories.GetActive(TeamId), out _).origin);

            lamps.name = "Lights";
            Assert.Null(Settle(data.Categories.EditTeam(TeamId, lamps)));
            // The edit is checked in the server's stored team categories, not only through the
            // client.
            Assert.Equal("Lights", server.State.teamCategories[TeamId].Single().name);
            var chairs = new CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "Chairs", order = 0, products = new GuidSerializable[0] };
            Assert.Null(Settle(data.Categories.AddGlobal(chairs)));
            // Sorted by name, so the check does not depend on the order in which the server keeps
            // the categories.
            Assert.Equal(new[] { "Chairs", "Furniture", "Signs" }, server.State.globalCategories.Select(c => c.name).OrderBy(n => n));
            Assert.Null(Settle(data.Categories.DeleteGlobal(chairs.id)));
            Assert.Null(Settle(data.Categories.DeleteTeam(TeamId, lamps.id)));
            // The team's list still exists on the server after its only category is deleted, but
            // it is now empty.
            Assert.Empty(server.State.teamCategories[TeamId]);
            // Deleting an id that was never added reports NotFoundException rather than
            // succeeding.
            Assert.IsType<NotFoundException>(Settle(data.Categories.DeleteGlobal(Guid.NewGuid())));
        }

        [Fact]
        public void ProductsAreListedAddedEditedAndDeleted()
        {
            SignIn();
            // Expects the nine products of the seeded catalogue, before the lamp is added.
            Assert.Equal(9, Settle(data.Products.GetAll(), out _).products.Count);
            var lamp = new ProductsList.ProductInfo { id = Guid.NewGuid(), name = "Lamp" };
            Assert.Null(Settle(data.Products.Add(lamp)));
            lamp.name = "Floor lamp";
            Assert.Null(Settle(data.Products.Edit(lamp)));
            Assert.Equal("Floor lamp", Settle(data.Products.GetById(lamp.id), out _).name);
            // The team's customized name for the shelf in metric units is expected to be "Shelf
            // 120", the name the document tests also use to place it.
            Assert.Equal("Shelf 120", Settle(data.Products.GetCustomizedName(TeamId, Shelf, MeasurementUnit.Metric), out _));
            Assert.Null(Settle(data.Products.Delete(lamp.id)));
            Assert.False(server.State.products.ContainsKey(lamp.id));
            // After deletion, looking the product up again reports NotFoundException.
            Settle(data.Products.GetById(lamp.id), out var error);
            Assert.IsType<NotFoundException>(error);
        }

        [Fact]
        public void PrivateAndSharedSettingsAreReadSetAndDeleted()
        {
            SignIn();
            // The shared recipients setting is seeded. The private rotation setting is not, so
            // reading it reports NotFoundException.
            Assert.Equal("support@ixvono.test", Settle(data.Settings.Get(SettingSharedKey.UserReportRecepients), out _));
            Settle(data.Settings.Get(SettingPrivateKey.RotateTopdownViewAroundYInDegrees), out var error);
            Assert.IsType<NotFoundException>(error);

            Assert.Null(Settle(data.Settings.Set(SettingPrivateKey.RotateTopdownViewAroundYInDegrees, "90")));
            Assert.Null(Settle(data.Settings.Set(SettingSharedKey.CrashlogRecepients, "dev@ixvono.test")));
            // Private settings are stored on the user's server record, keyed by the enum member's
            // name.
            Assert.Equal("90", server.State.FindUserByEMail(AdminEMail).settings["RotateTopdownViewAroundYInDegrees"]);
            // Quitting and signing in again shows that the private value was kept by the server,
            // not only cached by the client.
            Quit();
            SignIn();
            Assert.Equal("90", Settle(data.Settings.Get(SettingPrivateKey.RotateTopdownViewAroundYInDegrees), out _));
            // The shared list returned to the client holds exactly as many entries as the server
            // keeps.
            Assert.Equal(server.State.sharedSettings.Count, Settle(data.Settings.GetAllShared(), out _).values.Count);

            Assert.Null(Settle(data.Settings.Delete(SettingPrivateKey.RotateTopdownViewAroundYInDegrees)));
            Assert.Null(Settle(data.Settings.Delete(SettingSharedKey.CrashlogRecepients)));
            // Deleting the one private setting leaves the user's private list empty.
            Assert.Empty(Settle(data.Settings.GetAllPrivate(), out _).values);
            Assert.DoesNotContain(SettingSharedKey.CrashlogRecepients.ToString(), server.State.sharedSettings.Keys);
        }

        [Fact]
        public void InboxMessagesAreListedReadAndDeletedWithTheNewMailFlag()
        {
            // A short ping interval, so the waits on NewMailAvailable below fit into their time
            // limit.
            SignIn(secondsBetweenPings: 0.2f);
            Assert.Empty(Settle(data.Messages.GetAll(true), out _));
            Assert.False(connector.NewMailAvailable.Value);
            var messageId = Guid.NewGuid();
            // The message is sent to the signed-in user alone; the recipient's serializable id is
            // converted to a Guid for Send.
            Assert.Null(Settle(data.Messages.Send(messageId, new[] { profile.CurrentUserInfo.Value.id }.Select(id => (Guid)id).ToArray(), "hello")));
            // The flag is waited on, not read at once, because the client only learns of new mail
            // later.
            Assert.True(FrameLoop.RunUntil(() => connector.NewMailAvailable.Value, 10));

            Assert.Equal(new[] { messageId }, Settle(data.Messages.GetAll(true), out _));
            var message = Settle(data.Messages.GetById(messageId), out _);
            // The stored message keeps its text and records the signed-in user as its sender.
            Assert.Equal(("hello", (Guid)profile.CurrentUserInfo.Value.id), (message.text, (Guid)message.senderId));
            Assert.Null(Settle(data.Messages.Delete(messageId)));
            Assert.Empty(Settle(data.Messages.GetAll(true), out _));
            // Once the only message is deleted, the flag has to turn back off.
            Assert.True(FrameLoop.RunUntil(() => !connector.NewMailAvailable.Value, 10));
        }

        [Fact]
        public void LanguagePacksAndTranslationsAreListedSetAndDeleted()
        {
            SignIn();
            // Expects the two seeded language packs, in this order.
            Assert.Equal(new[] { "en", "de" }, Settle(data.Localization.GetAll(), out _));
            // In the seeded English pack, the key "Delete" translates to itself.
            Assert.True(Settle(data.Localization.GetById("en"), out _).TryGet("Delete", out var text));
            Assert.Equal("Delete", text);
            Assert.Null(Settle(data.Localization.SetTranslation("en", "Delete", "Remove")));
            Assert.Equal("Remove", server.State.translations["en"]["Delete"]);
            Assert.Null(Settle(data.Localization.DeleteTranslation("en", "Delete")));
            Assert.False(server.State.translations["en"].ContainsKey("Delete"));
            // A language with no pack reports NotFoundException.
            Settle(data.Localization.GetById("fr"), out var error);
            Assert.IsType<NotFoundException>(error);
        }

        [Fact]
        public void MailsAreRecordedWithTheirAttachments()
        {
            SignIn();
            var parts = new SummaryReportPartsList { parts = new List<SummaryReportPartsList.PartConfig> { new SummaryReportPartsList.PartConfig { productId = Shelf, name = "Shelf", showInReport = true } } };
            // The team's summary report config is stored first, listing the shelf as shown in the
            // report; the summary mail below carries a part for that same shelf.
            Assert.Null(Settle(data.Teams.SetMetaData(TeamId, TeamMetaDataKey.SummaryReportConfig, JsonUtility.ToJson(parts))));
            var logo = new Texture2D(2, 2) { name = "logo" };

            Assert.Null(Settle(data.MailSender.SendScreenshot(new ScreenshotMail { sender = "Ada", subject = "view", bodyText = "look", imageFile = FileWrapper.FromFileName("shot.png", new byte[] { 1 }) })));
            Assert.Null(Settle(data.MailSender.SendSummaryReport(new SummaryReportMail
            {
                sender = "Ada", recipients = "boss@x", subject = "report", bodyText = "numbers", documentName = "Kitchen", teamLogo = logo, teamId = TeamId,
                imageFiles = new[] { FileWrapper.FromFileName("top.png", new byte[] { 2 }) },
                parts = new[] { new SummaryReportMail.PartInfo { productId = Shelf, quantity = 2 } }
            })));
            Assert.Null(Settle(data.MailSender.SendSystemLog(new SystemLogMail(SystemLogMail.LogTypes.CrashLog, "Ada", AdminEMail, "crash", "dev@x", "trace", new FileWrapper[0]))));
            // Sending does not record the mails at once, so the test waits until all three are
            // stored.
            Assert.True(FrameLoop.RunUntil(() => server.State.mails.Count == 3, 10));

            var mails = server.State.mails;
            // The mails are checked by index, in the order they were sent: screenshot, summary
            // report, system log.
            Assert.Equal(("screenshot", "shot.png"), (mails[0].kind, mails[0].attachments.Single().name));
            // The summary report keeps its recipients and its one part, and has two attachments.
            Assert.Equal(("summary report", "boss@x", 1, 2), (mails[1].kind, mails[1].recipients, mails[1].parts.Count, mails[1].attachments.Count));
            Assert.Equal(("system log", "dev@x"), (mails[2].kind, mails[2].recipients));
        }

        [Fact]
        public void TheExternalRendererTakesAJobAndSendsItsResult()
        {
            SignIn(secondsBetweenPings: 0.2f);
            var rendererRoot = new GameObject("Renderer");
            try
            {
                // A copy of the loaded config, so switching on externalRendererMode does not
                // change the loaded asset itself.
                var rendererConfig = UnityEngine.Object.Instantiate(Resources.Load<ClientConfig>("ClientConfig"));
                rendererConfig.externalRendererMode = true;
                var renderer = rendererRoot.AddComponent<IxvoNo.ServerConnector.ServerConnector>();
                renderer.Init(2, Resources.Load<GlobalConfig>("GlobalConfig"), rendererConfig, localCache);
                // The renderer connector must reach DatabaseSelected before its external renderer
                // login.
                Assert.True(FrameLoop.RunUntil(() => renderer.State.Value == ConnectionState.DatabaseSelected, 10));
                Assert.Null(Settle(renderer.API.ExternalRendererLogin("renderer-1")));
                // After that login, the renderer's connection state is expected to be back at New.
                Assert.Equal(ConnectionState.New, renderer.State.Value);
                // The main client learns through its pings that a renderer is available.
                Assert.True(FrameLoop.RunUntil(() => connector.ExternalRendererAvailable.Value, 10));

                var wanted = new ExternalRendererData { documentRevisionId = Guid.NewGuid(), cameraPosition = new Vector3(1, 2, 3), fieldOfView = 40, externalRendererJobType = ExternalRendererJobType.Image };
                Assert.Null(Settle(data.MailSender.SendScreenshot(new ScreenshotMail { sender = "Ada", subject = "hq", imageFile = FileWrapper.FromFileName("draft.png", new byte[] { 1 }), useExternalRenderer = true, externalRendererData = wanted })));
                // The ping is forced, so the renderer sees the new job without waiting for its
                // ping period.
                Assert.Null(Settle(renderer.API.ForceSendExternalRendererPing()));
                Assert.True(renderer.NewExternalRendererJobRequestAvailable.Value);

                var job = Settle(renderer.API.ExternalRendererJobRequest(), out _);
                // The job carries the revision, camera position and field of view that the
                // screenshot mail asked for.
                Assert.Equal(((Guid)wanted.documentRevisionId, wanted.cameraPosition, 40f), ((Guid)job.externalRendererData.documentRevisionId, job.externalRendererData.cameraPosition, job.externalRendererData.fieldOfView));
                Assert.Null(Settle(renderer.API.ExternalRendererJobResponse(job.jobId, true, Image.Create(Guid.NewGuid(), "render.png", "", new byte[] { 7 }))));
                // The renderer's image is added to the screenshot mail after the client's own
                // draft.
                Assert.Equal(new[] { "draft.png", "render.png" }, server.State.mails.Last().attachments.Select(a => a.name));
                Assert.Null(Settle(renderer.API.ForceSendExternalRendererPing()));
                // After the job has been taken and answered, a new ping no longer reports a
                // waiting job.
                Assert.False(renderer.NewExternalRendererJobRequestAvailable.Value);
                // A further job request finds none and reports NotFoundException.
                Settle(renderer.API.ExternalRendererJobRequest(), out var error);
                Assert.IsType<NotFoundException>(error);
            }
            finally
            {
                // Destroying the renderer's object in finally keeps its connector from outliving
                // the test, even when an assertion fails.
                UnityEngine.Object.Destroy(rendererRoot);
            }
        }
    }
}
