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
        private readonly PlayerFixture fixture;

        public ReportsTests(PlayerFixture fixture) => this.fixture = fixture;

        private const string PdfSettings = "SummaryReportSettingsManager(Clone)/";
        private const string Body = PdfSettings + "Canvas/SummaryReportSettingsBody(Clone)/";
        private const string PdfMode = PdfSettings + "Canvas/ToggleIxvoNoFloat(Clone)";

        private static bool IsOn(string path) => Shown(path)?.GetComponent<Toggle>().isOn == true;

        private ServerState.User Admin() { lock (fixture.State) return fixture.State.FindUserByEMail(ServerTestBase.AdminEMail); }

        /// <summary>The PDF settings as the server keeps them for that coverage, or null.</summary>
        private SummaryReportSettings? Saved(SummaryReportSettings.Coverage coverage)
        {
            lock (fixture.State)
            {
                var admin = Admin();
                var values = coverage == SummaryReportSettings.Coverage.Team ? fixture.State.teams[admin.teamId].metaData : admin.settings;
                return values.TryGetValue(nameof(SummaryReportSettings), out var json) ? JsonUtility.FromJson<SummaryReportSettings>(json) : null;
            }
        }

        private void ForgetThePdfSettings()
        {
            lock (fixture.State)
            {
                var admin = Admin();
                fixture.State.teams[admin.teamId].metaData.Remove(nameof(SummaryReportSettings));
                admin.settings.Remove(nameof(SummaryReportSettings));
            }
        }

        /// <summary>The main menu's entry opens the PDF settings (once the form it replaces has gone).</summary>
        private static void OpenThePdfSettings(string entry, string toggleLabel)
        {
            Program.Click(MenuEntry(entry));
            Assert.True(FrameLoop.RunUntil(() => Shown(PdfMode + "/Text") != null && TextOf(PdfMode + "/Text") == toggleLabel && Shown("MainMenu(Clone)") == null
                && UnityEngine.Object.FindObjectsOfType<IxvoNo.uGUIForms.SummaryReportSettingsManager>().Length == 1, 20), "the PDF settings do not show: " + entry);
        }

        [Fact]
        public void ThePdfSettingsOfTheTeamAndOfAllTeamsAreSwitchedSavedAndShownAgain()
        {
            try
            {
                SignInAndOpenTheMainMenu();
                OpenThePdfSettings("PDF settings", "PDF mode for the team");
                Assert.False(IsOn(Body + "TitlePage"));

                // the PDF mode on: every page; the summary page off
                Program.Click(Program.Find(PdfMode));
                Assert.True(FrameLoop.RunUntil(() => IsOn(Body + "TitlePage") && IsOn(Body + "ImagesPage/Image3D") && IsOn(Body + "SummaryPage"), 20), "the PDF mode does not turn the pages on");
                Program.Click(Program.Find(Body + "SummaryPage"));
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Team) is { PDFModeEnabled: true, ShowTitlePage: true, ShowSummaryPage: false }, 20), "the team's settings are not saved");
                Assert.Equal("1", TextOf(Body + "TitlePage/Number"));
                Assert.Equal("", TextOf(Body + "SummaryPage/Number"));

                // all teams: their own settings, off until switched on
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                OpenThePdfSettings("PDF settings (all teams)", "PDF mode for all teams");
                Assert.False(IsOn(Body + "TitlePage"));
                Program.Click(Program.Find(PdfMode));
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Global) is { PDFModeEnabled: true, ShowSummaryPage: true }, 20), "the settings of all teams are not saved");

                // reopened, the team's show what was saved
                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                OpenThePdfSettings("PDF settings", "PDF mode for the team");
                Assert.True(FrameLoop.RunUntil(() => IsOn(Body + "TitlePage") && IsOn(Body + "ImagesPage/Image2D") && !IsOn(Body + "SummaryPage"), 20), "the team's settings are not shown again");

                // the PDF mode off: no page
                Program.Click(Program.Find(PdfMode));
                Assert.True(FrameLoop.RunUntil(() => Saved(SummaryReportSettings.Coverage.Team) is { PDFModeEnabled: false } && !IsOn(Body + "TitlePage"), 20), "the PDF mode does not turn off");

                Program.Click(Program.Find(PdfSettings + "MinimizableList(Clone)/MenuButton"));
                Program.Click(MenuEntry("Document"));
                Assert.True(FrameLoop.RunUntil(() => Shown(PdfSettings) == null, 20), "the PDF settings stay");
                Program.Click(Reach(Overlay + "MainMenuButton"));
                SignOutFromTheMainMenu();
            }
            finally
            {
                ForgetThePdfSettings();
            }
        }

        private ServerState.Mail[] SystemLogsTo(string recipients)
        {
            lock (fixture.State) return fixture.State.mails.Where(mail => mail.kind == "system log" && mail.recipients == recipients).ToArray();
        }

        [Fact]
        public void ABugReportWithTheSystemLogReachesItsRecipientsAndAnEmptyOneIsNotSent()
        {
            const string Form = "ReportBug(Clone)/OneColumnPopup(Clone)/Panel/";
            const string Text = Form + "TitledInputMultiline(Clone)/Input", Send = Form + "CenteredButton(Clone)";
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
            Assert.True(FrameLoop.RunUntil(() => Interactable(Send), 5), "Send stays inactive");
            Program.Click(Program.Find(Send));
            Assert.True(FrameLoop.RunUntil(() => SystemLogsTo("support@ixvono.test").Length == before + 1, 20), "no bug report mail");
            var report = SystemLogsTo("support@ixvono.test").Last();
            Assert.Equal("The floor turns red", report.bodyText);
            Assert.Equal(new[] { "ConsoleLog.txt", "screenshot.png", "summary.txt" }, report.attachments.Select(a => a.name));
            // the log keeper has kept the session's log since the start, and mailed its errors' reports
            Assert.Contains("[ProductsBankServer]", System.Text.Encoding.UTF8.GetString(report.attachments[0].body));
            Assert.NotEmpty(SystemLogsTo("crashes@ixvono.test"));
            Assert.True(FrameLoop.RunUntil(() => Shown("ReportBug(Clone)") == null, 20), "the form stays");
            SignOutFromTheMainMenu();
        }
    }
}
