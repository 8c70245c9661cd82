/*
 * Drives the PDF settings form, the bug report form, the document form's picture button and the
 * product report's CSV download and upload through the player, then checks the results in the
 * server state held by the fixture. Every read or write of fixture.State here is done while
 * holding a lock on it. ForgetThePdfSettings restores the seeded state in two places: through the
 * program's data calls, whose caches outlive a sign-out, and directly in the server state. The
 * tests call it at the start, before signing out and again in a finally, so a failed test still
 * leaves the seeded values behind. Each promise the program returns is waited on by Settle, which
 * pumps frames until the promise settles.
 */
using System;
using System.Linq;
using IxvoNo.DTS;
using IxvoNo.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>The PDF settings, the summary report, the product report and the bug report, driven through the player
    /// as a user drives them, signed in as the seeded administrator.</summary>
    [Collection("Player")]
    public class ReportsTests
    {
        /// <summary>
        /// The shared player fixture. Its State is the server's state, which these tests read and
        /// reset under a lock.
        /// </summary>
        private readonly PlayerFixture fixture;

        public ReportsTests(PlayerFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Hierarchy paths of the cloned settings manager, its body of page toggles and its PDF
        /// mode toggle. The body and mode paths are built onto the manager's path, so renaming the
        /// root changes all three.
        /// </summary>
        private const string PdfSettings = "SummaryReportSettingsManager(Clone)/";
        private const string Body = PdfSettings + "Canvas/SummaryReportSettingsBody(Clone)/";
        private const string PdfMode = PdfSettings + "Canvas/ToggleIxvoNoFloat(Clone)";

        /// <summary>
        /// The null-conditional makes a hidden or missing toggle read as off instead of throwing,
        /// and == true turns the bool? into a plain bool.
        /// </summary>
        private static bool IsOn(string path) => Shown(path)?.GetComponent<Toggle>().isOn == true;

        /// <summary>
        /// Callers such as Saved already hold this lock and take it again here; C#'s lock allows
        /// that on the same thread.
        /// </summary>
        private ServerState.User Admin() { lock (fixture.State) return fixture.State.FindUserByEMail(ServerTestBase.AdminEMail); }

        /// <summary>The PDF settings as the server keeps them for that coverage, or null.</summary>
        private SummaryReportSettings? Saved(SummaryReportSettings.Coverage coverage)
        {
            lock (fixture.State)
            {
                var admin = Admin();
                // Team coverage reads the team's metaData. Any other coverage, which is Global in
                // these tests, reads the administrator's own settings.
                var values = coverage == SummaryReportSettings.Coverage.Team ? fixture.State.teams[admin.teamId].metaData : admin.settings;
                // The settings are stored as JSON under the type's name. A missing key gives null,
                // which none of the tests' property patterns match.
                return values.TryGetValue(nameof(SummaryReportSettings), out var json) ? JsonUtility.FromJson<SummaryReportSettings>(json) : null;
            }
        }

        /// <summary>The team's product report that the seed holds (as a manager's upload left it).</summary>
        private static readonly string SeededProductReport = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(ServerState.DefaultSeedPath))
            .RootElement.GetProperty("teams")[0].GetProperty("metaData").GetProperty("SummaryReportConfig").GetString();

        /// <summary>Signed in: the team's and all teams' PDF settings go and the team's product report is the seeded one again, through the
        /// program's data (its caches outlive a sign-out), and from the server.</summary>
        private void ForgetThePdfSettings()
        {
            // The program's data calls need a signed-in profile. With nobody signed in, for
            // example in a finally after a failed sign-in, only the server state below is reset.
            if (Root.Root.Profile.UserExists.Value)
            {
                var teamId = Root.Root.Profile.CurrentTeamInfo.Value.id;
                // All three calls are made while the array is built, and only then settled one by
                // one: the team's PDF settings are deleted, the product report is set back to the
                // seeded JSON, and the user's own PDF settings are deleted.
                foreach (var promise in new[] { Root.Root.Data.Teams.DeleteMetaData(teamId, IxvoNo.DTS.Enums.TeamMetaDataKey.SummaryReportSettings),
                    Root.Root.Data.Teams.SetMetaData(teamId, IxvoNo.DTS.Enums.TeamMetaDataKey.SummaryReportConfig, SeededProductReport),
                    Root.Root.Data.Settings.Delete(IxvoNo.DTS.Enums.SettingPrivateKey.SummaryReportSettings) })
                    Settle(promise);
            }
            // The server is reset directly as well, under the same keys that Saved and the upload
            // test read, so the reset holds even when the program's calls above were skipped.
            lock (fixture.State)
            {
                var admin = Admin();
                fixture.State.teams[admin.teamId].metaData.Remove(nameof(SummaryReportSettings));
                fixture.State.teams[admin.teamId].metaData["SummaryReportConfig"] = SeededProductReport;
                admin.settings.Remove(nameof(SummaryReportSettings));
            }
        }

        private static void Settle(IxvoNo.Common.Promises.IPromise promise)
        {
            // Always runs its callback on either outcome, so a rejected promise also ends this
            // wait. Only a promise still pending at RunUntil's limit of 10 fails the assertion.
            bool settled = false;
            promise.Always(() => settled = true);
            Assert.True(FrameLoop.RunUntil(() => settled, 10), "the promise did not settle");
        }

        /// <summary>The main menu's entry opens the PDF settings (once the form it replaces has gone).</summary>
        private static void OpenThePdfSettings(string entry, string toggleLabel)
        {
            Program.Click(MenuEntry(entry));
            // Four conditions must hold together: the toggle's label names the expected coverage,
            // the main menu has gone, and exactly one settings manager exists. The last condition
            // keeps a manager that is still being torn down from satisfying the wait.
            Assert.True(FrameLoop.RunUntil(() => Shown(PdfMode + "/Text") != null && TextOf(PdfMode + "/Text") == toggleLabel && Shown("MainMenu(Clone)") == null
                && UnityEngine.Object.FindObjectsOfType<IxvoNo.uGUIForms.SummaryReportSettingsManager>().Length == 1, 20), "the PDF settings do not show: " + entry);
        }

        [Fact]
        public void ThePdfSettingsOfTheTeamAndOfAllTeamsAreSwitchedSavedAndShownAgain()
        {
            try
            {
                SignInAndOpenTheMainMenu();
                // The reset comes before the form opens, so the form starts with no saved
                // settings; the TitlePage-off check below depends on that.
                ForgetThePdfSettings();
                OpenThePdfSettings("PDF settings", "PDF mode for the team");
                Assert.False(IsOn(Body + "TitlePage"));

                // the PDF mode on: every page; the summary page off
                Program.Click(Program.Find(PdfMode));
                // Switching the mode on turns every page toggle on at once. Three of those toggles
                // are sampled here.
                Assert.True(FrameLoop.RunUntil(() => IsOn(Body + "TitlePage") && IsOn(Body + "ImagesPage/Image3D") && IsOn(Body + "SummaryPage"), 20), "the PDF mode does not turn the pages on");
                Program.Click(Program.Find(Body + "SummaryPage"));
                // Turning the summary page off is what saves the settings. The pattern requires
                // the team's stored JSON to have the mode and the title page on and the summary
                // page off.
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Team) is { PDFModeEnabled: true, ShowTitlePage: true, ShowSummaryPage: false }, 20), "the team's settings are not saved");
                // With the summary page off, the title page is numbered 1 and the summary page
                // shows no number.
                Assert.Equal("1", TextOf(Body + "TitlePage/Number"));
                Assert.Equal("", TextOf(Body + "SummaryPage/Number"));

                // all teams: their own settings, off until switched on
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                OpenThePdfSettings("PDF settings (all teams)", "PDF mode for all teams");
                // The all-teams settings start off, even though the team's settings were just
                // saved with the mode on.
                Assert.False(IsOn(Body + "TitlePage"));
                Program.Click(Program.Find(PdfMode));
                // Global coverage is read from the administrator's settings, not from the team's
                // metaData.
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Global) is { PDFModeEnabled: true, ShowSummaryPage: true }, 20), "the settings of all teams are not saved");

                // reopened, the team's show what was saved
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                OpenThePdfSettings("PDF settings", "PDF mode for the team");
                // Image2D is checked although only Image3D was looked at before. The mode turned
                // every page on, and the summary page stays off as it was saved.
                Assert.True(FrameLoop.RunUntil(() => IsOn(Body + "TitlePage") && IsOn(Body + "ImagesPage/Image2D") && !IsOn(Body + "SummaryPage"), 20), "the team's settings are not shown again");

                // the PDF mode off: no page
                Program.Click(Program.Find(PdfMode));
                // The wait needs both the stored value and the shown toggle, so the form and the
                // server agree that the mode is off.
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Team) is { PDFModeEnabled: false } && !IsOn(Body + "TitlePage"), 20), "the PDF mode does not turn off");

                // The form is left for the Document form before the reset, so the form cannot save
                // again after the reset.
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                Program.Click(MenuEntry("Document"));
                Assert.True(FrameLoop.RunUntil(() => Shown(PdfSettings) == null, 20), "the PDF settings stay");
                ForgetThePdfSettings();
                Program.Click(Reach(Overlay + "MainMenuButton"));
                SignOutFromTheMainMenu();
            }
            finally
            {
                // Runs on success as well; the reset only repeats what was already done.
                ForgetThePdfSettings();
            }
        }

        private ServerState.Mail[] SystemLogsTo(string recipients)
        {
            // The recipients field is compared as one whole string, so a mail sent to several
            // recipients at once does not count here.
            lock (fixture.State) return fixture.State.mails.Where(mail => mail.kind == "system log" && mail.recipients == recipients).ToArray();
        }

        [Fact]
        public void ABugReportWithTheSystemLogReachesItsRecipientsAndAnEmptyOneIsNotSent()
        {
            const string Form = "ReportBug(Clone)/OneColumnPopup(Clone)/Panel/";
            const string Text = Form + "TitledInputMultiline(Clone)/Input", Send = Form + "CenteredButton(Clone)";
            // The count is taken before anything else, as a baseline for the mails this test adds.
            int before = SystemLogsTo("support@ixvono.test").Length;
            SignInAndOpenTheMainMenu();
            Assert.True(FrameLoop.RunUntil(() => Interactable("MainMenu(Clone)/Canvas/LeftPanel/ReportBug"), 20), "no report bug button");
            Program.Click(Program.Find("MainMenu(Clone)/Canvas/LeftPanel/ReportBug"));
            Assert.Equal("What happened?", TextOf(Form + "Title(Clone)[1]/Text"));

            // an empty text: the form does not send
            Program.Type(Reach(Text), "");
            Assert.False(Interactable(Send));
            Program.Click(Program.Find(Send));
            FrameLoop.RunFrame();
            Assert.Equal(before, SystemLogsTo("support@ixvono.test").Length);

            Program.Type(Program.Find(Text), "The floor turns red");
            // Typing a text should make Send active within RunUntil's limit of 5.
            Assert.True(FrameLoop.RunUntil(() => Interactable(Send), 5), "Send stays inactive");
            Program.Click(Program.Find(Send));
            // The wait is for exactly one more mail than the baseline.
            Assert.True(FrameLoop.RunUntil(() => SystemLogsTo("support@ixvono.test").Length == before + 1, 20), "no bug report mail");
            var report = SystemLogsTo("support@ixvono.test").Last();
            Assert.Equal("The floor turns red", report.bodyText);
            // The names are compared in order, so the console log must be the first attachment,
            // which the next check relies on.
            Assert.Equal(new[] { "ConsoleLog.txt", "screenshot.png", "summary.txt" }, report.attachments.Select(a => a.name));
            // the log keeper has kept the session's log since the start, and mailed its errors' reports
            Assert.Contains("[ProductsBankServer]", System.Text.Encoding.UTF8.GetString(report.attachments[0].body));
            // At least one system log must also have gone to the crash recipient.
            Assert.NotEmpty(SystemLogsTo("crashes@ixvono.test"));
            Assert.True(FrameLoop.RunUntil(() => Shown("ReportBug(Clone)") == null, 20), "the form stays");
            SignOutFromTheMainMenu();
        }

        private ServerState.Mail[] Mails(string kind)
        {
            lock (fixture.State) return fixture.State.mails.Where(mail => mail.kind == kind).ToArray();
        }

        private static bool ShelfsBundleLoaded()
        {
            // True once the products bank has the shelf's product GUID in its cache. Any
            // exception, such as a bank that is not ready, counts as not loaded, so RunUntil can
            // poll this safely.
            try { return Core_old.GetProductsBank().AvailableInCache(new System.Collections.Generic.HashSet<Guid> { Guid.Parse("a1b2c3d4-0001-4000-8000-000000000001") }); }
            catch (Exception) { return false; }
        }

        /// <summary>The document form's picture button, then the screenshot editor's Accept.</summary>
        private static void SendThePicture()
        {
            // The button must take input before the click; the screenshot editor it opens is then
            // accepted.
            Assert.True(FrameLoop.RunUntil(() => Interactable("Document(Clone)/Canvas/PDF(Clone)"), 20), "the picture button is not active");
            Program.Click(Program.Find("Document(Clone)/Canvas/PDF(Clone)"));
            Program.Click(Reach("ScreenshotEditor(Clone)/Canvas/Accept(Clone)"));
        }

        /// <summary>From the main menu, a new document of the documents window, its menu accepted.</summary>
        private static void OpenANewDocument()
        {
            Program.Click(MenuEntry("All documents"));
            Program.Click(Reach(Overlay + "CreateNewDocumentButton"));
            Assert.True(FrameLoop.RunUntil(() => Interactable("OptionsMenu(Clone)/Canvas/Accept(Clone)"), 20), "no new document");
            Program.Click(Program.Find("OptionsMenu(Clone)/Canvas/Accept(Clone)"));
            // The new document counts as open once no product controller is active any more.
            Assert.True(FrameLoop.RunUntil(() => !UnityEngine.Object.FindObjectsOfType<IxvoNo.SceneControllers.ProductController>().Any(product => product.gameObject.activeInHierarchy), 20), "the new document holds products");
        }

        [Fact]
        public void WithThePdfModeOnThePictureButtonSendsTheSummaryReportOfTheScenesProductsAndWithItOffThePicture()
        {
            var settings = SummaryReportSettings.Default;
            // Every page and the mode are switched on and saved for the team through the program
            // before the document is built, so the picture button sends a report.
            settings.PDFModeEnabled = settings.ShowTitlePage = settings.ShowImage2D = settings.ShowImage3D = settings.ShowSummaryPage = true;
            try
            {
                SignInAndOpenTheMainMenu();
                Settle(Root.Root.Profile.SummaryReport.Save(SummaryReportSettings.Coverage.Team, settings));
                // the seeded product report lists the products: two shelves and a counter in a new document
                OpenANewDocument();
                DocumentTests.PlaceAProduct("Shelf 120");
                DocumentTests.PlaceAProduct("Shelf 120");
                DocumentTests.PlaceAProduct("Counter 80");

                // Baselines of both mail kinds, so the checks below count only this test's mails.
                int reports = Mails("summary report").Length, pictures = Mails("screenshot").Length;
                SendThePicture();
                // The failure message lists both counts, which shows whether a plain picture went
                // out instead.
                Assert.True(FrameLoop.RunUntil(() => Mails("summary report").Length == reports + 1, 30), "no summary report; mails: " + string.Join(", ", Mails("screenshot").Length, Mails("summary report").Length));
                var report = Mails("summary report").Last();
                // Only the subject's part before the first ';' is compared.
                Assert.Equal("Your IxvoNo design", report.subject.Split(';')[0]);
                // The parts are name and count pairs. After sorting by name, the two placed Shelf
                // 120 give ("Shelf 120", 2).
                Assert.Equal(new[] { ("Counter 80", 1), ("Shelf 120", 2) }, report.parts.OrderBy(part => part.name));
                // the team's logo, the 3D picture and the 2D projections
                Assert.True(report.attachments.Count > 2, "the summary report has " + report.attachments.Count + " attachments");

                // the PDF mode off: the picture alone
                Program.Click(Reach(Overlay + "MainMenuButton"));
                OpenThePdfSettings("PDF settings", "PDF mode for the team");
                // The team's mode was saved on above, so this click turns it off.
                Program.Click(Program.Find(PdfMode));
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Team) is { PDFModeEnabled: false }, 20), "the PDF mode does not turn off");
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                Program.Click(MenuEntry("Document"));
                SendThePicture();
                Assert.True(FrameLoop.RunUntil(() => Mails("screenshot").Length == pictures + 1, 30), "no picture mail");
                // The summary report count stays at reports + 1: with the mode off, the button
                // sends only the screenshot mail.
                Assert.Equal(reports + 1, Mails("summary report").Length);
                Assert.Equal(("IxvoNo", "Here are the pictures of your design."), (Mails("screenshot").Last().sender, Mails("screenshot").Last().bodyText));
                // a new document, so that the next sign-in does not open the one with the products
                Program.Click(Reach(Overlay + "MainMenuButton"));
                // The new document is opened before the reset and the sign-out, so the placed
                // products are not what the next sign-in opens.
                OpenANewDocument();
                ForgetThePdfSettings();
                Program.Click(Reach(Overlay + "MainMenuButton"));
                SignOutFromTheMainMenu();
            }
            finally
            {
                ForgetThePdfSettings();
            }
        }

        [Fact]
        public void TheProductReportIsDownloadedAsCsvAndUploadedBackWithItsUnitsAndACancelledUploadSavesNothing()
        {
            const string Dialog = "ProductsReportInfoMeasurementUnitsEditorDialog(Clone)/";
            // The folder name is a fresh GUID in N format, 32 hex digits, so runs do not share a
            // folder.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IxvoNo.Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            var csv = System.IO.Path.Combine(folder, "products.csv");
            // Standard input is kept here and restored in the finally, because the download
            // replaces it.
            var input = Console.In;
            try
            {
                SignInAndOpenTheMainMenu();
                ForgetThePdfSettings();
                // The download lists products from the products bank, so the test waits until the
                // shelf's bundle is cached.
                Assert.True(FrameLoop.RunUntil(ShelfsBundleLoaded, 20), "the bundles are not loaded");
                // the dialog saves the units into the team's PDF settings, which it needs there (as the PDF settings form saves them)
                Settle(Root.Root.Profile.SummaryReport.Save(SummaryReportSettings.Coverage.Team, SummaryReportSettings.Default));
                // One controller serves both the download and the two uploads below.
                var report = Core_old.GetProductReportInfoController();

                // the download: the file dialog names the file; a line for each product of the catalogue and each option (Stool 40, without a bundle, without its options)
                Console.SetIn(new System.IO.StringReader(csv + "\n" + csv + "\n" + csv + "\n"));
                Settle(report.SaveAllAvailableProductsToCSV());
                var lines = System.IO.File.ReadAllLines(csv);
                // The header line starts with these four quoted column names.
                Assert.StartsWith("\"ProductID\",\"ProductOptionID\",\"ProductOptionValue\",\"CategoryName\"", lines[0]);
                // The shelf's own line is the one whose option ID cell is empty; option lines
                // carry an ID there.
                var shelf = Array.FindIndex(lines, line => line.StartsWith("\"a1b2c3d4-0001-4000-8000-000000000001\",\"\","));
                Assert.True(shelf > 0, "no line for the shelf: " + string.Join(" | ", lines));
                Assert.Contains(lines, line => line.StartsWith("\"a1b2c3d4-0002-4000-8000-000000000002\",\"\","));
                // Exactly one line starts with the third product's ID, so no option lines follow
                // it.
                Assert.Single(lines, line => line.StartsWith("\"a1b2c3d4-0003-4000-8000-000000000003\","));

                // its notes and price filled in (Unity's JsonUtility keeps no nullable, so the price is not kept), the file goes back with the currency and the weight unit of the dialog
                var cells = lines[shelf].Split(',');
                cells[9] = "\"120.50\"";
                cells[11] = "\"oak only\"";
                lines[shelf] = string.Join(",", cells);
                System.IO.File.WriteAllLines(csv, lines);
                // The upload returns a promise and opens the units dialog; the promise settles
                // only after the dialog's OK or Cancel.
                var uploaded = report.LoadProductsReportInfoFromCSV(SummaryReportSettings.Coverage.Team);
                Assert.Equal("Upload products.csv", TextOf(Dialog + "OneColumnPopup(Clone)/Panel/CenteredButton(Clone)/Label"));
                // USD comes from the default settings saved above, which the dialog reads back
                // from the team's PDF settings.
                Assert.True(FrameLoop.RunUntil(() => InputText(Dialog + "OneColumnPopup(Clone)/Panel/LayoutCurrencyUnitSelector(Clone)/Input") == "USD", 5), "the saved currency is not shown");
                Program.Type(Program.Find(Dialog + "OneColumnPopup(Clone)/Panel/LayoutCurrencyUnitSelector(Clone)/Input"), "");
                // An empty currency disables OK.
                Assert.False(Interactable(Dialog + "OneColumnPopup(Clone)/Panel/CenteredButton(Clone)")); // no currency
                Program.Type(Program.Find(Dialog + "OneColumnPopup(Clone)/Panel/LayoutCurrencyUnitSelector(Clone)/Input"), "EUR");
                // Toggle1 is the weight unit that is saved below as "{0} lb".
                Program.Click(Program.Find(Dialog + "OneColumnPopup(Clone)/Panel/LayoutWeightUnitSelector(Clone)/Toggle1"));
                Assert.True(FrameLoop.RunUntil(() => Interactable(Dialog + "OneColumnPopup(Clone)/Panel/CenteredButton(Clone)"), 5), "OK stays inactive");
                Program.Click(Program.Find(Dialog + "OneColumnPopup(Clone)/Panel/CenteredButton(Clone)"));
                Settle(uploaded);
                Assert.True(FrameLoop.RunUntil(() => Shown(Dialog) == null, 20), "the dialog stays");
                string saved;
                lock (fixture.State) saved = fixture.State.teams[Admin().teamId].metaData["SummaryReportConfig"];
                // The stored product report is JsonUtility JSON of a parts list. The shelf's own
                // entry is the one not flagged as an option config.
                var part = JsonUtility.FromJson<SummaryReportPartsList>(saved).parts.Single(config => config.productId == Guid.Parse("a1b2c3d4-0001-4000-8000-000000000001") && !config.isProductOptionConfig);
                Assert.Equal("oak only", part.additionalNotes);
                // The dialog's units are stored as format strings in the team's PDF settings, each
                // unit after a {0} placeholder.
                Assert.True(Saved(SummaryReportSettings.Coverage.Team) is { PricesFormat: "{0} EUR", WeightsFormat: "{0} lb" }, "the units are not saved");

                // cancelled: nothing is saved
                lock (fixture.State) fixture.State.teams[Admin().teamId].metaData.Remove("SummaryReportConfig");
                var cancelled = report.LoadProductsReportInfoFromCSV(SummaryReportSettings.Coverage.Team);
                // The dialog now opens with EUR, the currency the previous upload saved.
                Assert.Equal("EUR", InputText(Dialog + "OneColumnPopup(Clone)/Panel/LayoutCurrencyUnitSelector(Clone)/Input"));
                Program.Click(Reach(Dialog + "Canvas/Cancel(Clone)"));
                Settle(cancelled);
                Assert.True(FrameLoop.RunUntil(() => Shown(Dialog) == null, 20), "the dialog stays");
                // The removed key is still absent after the cancelled upload.
                lock (fixture.State) Assert.False(fixture.State.teams[Admin().teamId].metaData.ContainsKey("SummaryReportConfig"));

                ForgetThePdfSettings();
                SignOutFromTheMainMenu();
            }
            finally
            {
                // Standard input is restored before the reset, and the temp folder is deleted
                // recursively with the CSV in it.
                Console.SetIn(input);
                ForgetThePdfSettings();
                System.IO.Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Reach is used here, so a field that is not found goes through Reach's own handling
        /// rather than giving null.
        /// </summary>
        private static string InputText(string path) => Reach(path).GetComponent<InputField>().text;
    }
}
