using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using Program = IxvoNo.Player.Program;
using IxvoNo.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>The player's first scene, built once for the process (Core.Awake can run only once), against the
    /// stand-in server on a free port, with a fresh persistent data path (no last user: the sign-in form shows).</summary>
    public sealed class PlayerFixture : IDisposable
    {
        /// <summary>
        /// The server starts from the default seed, which holds the admin user the tests sign in
        /// as.
        /// </summary>
        private StandInServer server = new StandInServer(ServerState.Load(ServerState.DefaultSeedPath));
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "IxvoNo.Tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor, so this captures the roots from before
        /// the player's scene and Dispose destroys only what came after.
        /// </summary>
        private readonly HashSet<GameObject> before = new HashSet<GameObject>(RootObjects());
        private readonly int port = ServerTestBase.FreePort();

        public ServerState State => server.State;

        public PlayerFixture()
        {
            // This is set before LoadFirstScene so the player keeps its data in the fresh folder.
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", dataPath);
            server.Start(port);
            var serverConfig = Resources.Load<ClientConfig>("ClientConfig").GetServerConfig();
            serverConfig.socketServers[0].extPort = (ushort)port;
            serverConfig.webSocketServers[0].extPort = (ushort)port;
            Program.LoadFirstScene();
        }

        /// <summary>The server goes away (its connections close); it comes back on the same port with the same state.</summary>
        public void StopServer() => server.Dispose();

        public void StartServer()
        {
            // The new server takes over the old state, so users and sign-ins made before still
            // exist.
            server = new StandInServer(server.State);
            server.Start(port);
        }

        private static IEnumerable<GameObject> RootObjects()
        {
            // Passing true includes inactive objects, so hidden popups are cleaned up as well.
            foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>(true))
                if (transform.parent == null) yield return transform.gameObject;
        }

        public void Dispose()
        {
            // The roots are copied to a list before any is destroyed.
            foreach (var gameObject in new List<GameObject>(RootObjects()))
                if (!before.Contains(gameObject)) UnityEngine.Object.Destroy(gameObject);
            server.Dispose();
            // Setting null removes the variable again.
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", null);
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }

    /// <summary>The tests that run through the player share its one scene.</summary>
    [CollectionDefinition("Player")]
    public class PlayerCollection : ICollectionFixture<PlayerFixture> { }

    [Collection("Player")]
    public class PlayerStartTests
    {
        private readonly PlayerFixture fixture;

        public PlayerStartTests(PlayerFixture fixture) => this.fixture = fixture;

        internal const string Login = "LoginFull(Clone)/OneColumnPopup(Clone)/Panel/";
        /// <summary>
        /// "[1]" picks the second TitledInput, whose title is "Password".
        /// </summary>
        internal const string EMail = Login + "TitledInput(Clone)/Input", Password = Login + "TitledInput(Clone)[1]/Input";
        internal const string Accept = "LoginFull(Clone)/Canvas/Accept(Clone)";

        /// <summary>The active object at the path, or null.</summary>
        internal static GameObject Shown(string path)
        {
            // Program.Find throws ArgumentException when nothing active is at the path.
            try { return Program.Find(path); }
            catch (ArgumentException) { return null; }
        }

        internal static GameObject Reach(string path)
        {
            Assert.True(FrameLoop.RunUntil(() => Shown(path) != null, 20), "not shown: " + path);
            return Shown(path);
        }

        internal static string TextOf(string path)
        {
            var shown = Reach(path);
            var tmpText = shown.GetComponent<TMPro.TMP_Text>();
            // A text may be TextMeshPro or legacy UI Text.
            return tmpText != null ? tmpText.text : shown.GetComponent<Text>().text;
        }

        /// <summary>
        /// This is false when the object is not shown, has no Selectable, or its Selectable is not
        /// interactable.
        /// </summary>
        internal static bool Interactable(string path) => Shown(path)?.GetComponentInChildren<Selectable>()?.IsInteractable() == true;

        internal const string SignInLink = "SignUpSignIn(Clone)/OneColumnPopup(Clone)/Panel/LinkButton(Clone)";

        /// <summary>The sign-in form; at the start the first form offers to sign up or to sign in: its sign-in link.</summary>
        internal static void ReachSignInForm()
        {
            // At the start either the first form or the sign-in form may be up.
            Assert.True(FrameLoop.RunUntil(() => Interactable(EMail) || Interactable(SignInLink), 20), "neither the first form nor the sign-in form");
            if (Shown(EMail) == null) Program.Click(Program.Find(SignInLink));
            // It also waits for Connected, so a sign-in is not sent before the connection is up.
            Assert.True(FrameLoop.RunUntil(() => Root.Root.ServerConnector.State.Value == ConnectionState.Connected
                && Interactable(EMail) && Interactable(Password), 20), "the sign-in form's inputs are not active");
        }

        internal static void SignIn(string password, string eMail = ServerTestBase.AdminEMail)
        {
            Program.Type(Reach(EMail), eMail);
            Program.Type(Reach(Password), password);
            // Accept turns interactable only when both fields are filled.
            Assert.True(FrameLoop.RunUntil(() => Interactable(Accept), 5), "Accept is not clickable");
            Program.Click(Program.Find(Accept));
        }

        [Fact]
        public void TheProgramStartsConnectsAndShowsTheSignInForm()
        {
            ReachSignInForm();
            Assert.Equal("E-mail", TextOf(Login + "TitledInput(Clone)/Title"));
            Assert.Equal("Password", TextOf(Login + "TitledInput(Clone)[1]/Title"));
            // the form's connection widget is up and, connected, keeps its warning hidden
            Assert.NotNull(Shown(Overlay + "ServerConnectionStateWidgetBottomRight"));
            Assert.Null(Shown(Overlay + "ServerConnectionStateWidgetBottomRight/View"));
        }

        [Fact]
        public void SigningInShowsTheMainMenuWithTheUsersNameAndSigningOutShowsTheSignInFormAgain()
        {
            ReachSignInForm();
            // an empty field: the form refuses to send
            Program.Type(Reach(EMail), ServerTestBase.AdminEMail);
            Program.Type(Reach(Password), "");
            // Two frames give the form time to update Accept before the check.
            FrameLoop.RunFrame();
            FrameLoop.RunFrame();
            Assert.False(Interactable(Accept));
            SignIn("wrong");
            Reach(Login + "TitledButton(Clone)/Button"); // the user is not found: the reset-password offer
            Assert.True(FrameLoop.RunUntil(() => Shown(ErrorPopup) != null && TextOf(ErrorPopup) == "Something went wrong. Please try again.", 20), "the error popup does not say it");
            Assert.NotNull(Shown(EMail));

            SignInAndOpenTheMainMenu();
            Assert.Equal("Ada Admin", TextOf("MainMenu(Clone)/Canvas/LeftPanel/Items/User(Clone)/Name"));

            // Signing out shows the sign-in form for the last user; its Cancel (another user) the full form, as at the start.
            Program.Click(Program.Find("MainMenu(Clone)/Canvas/Exit(Clone)"));
            Assert.Equal("Ada Admin", TextOf("LoginHalf(Clone)/OneColumnPopup(Clone)/Panel/User(Clone)/Name"));
            Assert.True(FrameLoop.RunUntil(() => Interactable("LoginHalf(Clone)/OneColumnPopup(Clone)/Panel/TitledInput(Clone)/Input"), 20));
            Assert.Null(Shown("MainMenu(Clone)"));
            Program.Click(Program.Find("LoginHalf(Clone)/Canvas/Cancel(Clone)"));
            ReachSignInForm();
        }

        private const string ErrorPopup = "PopupMessage(Clone)/Canvas/ErrorMessage(Clone)/Text(Clone)";
        internal const string Menu = "MainMenu(Clone)/Canvas/LeftPanel/Items/";
        private const string Widget = "Canvas/WindowsManager(Clone)/ServerConnectionStateWidgetForMainMenu/View/StateText";
        internal const string Overlay = "Canvas/WindowsManager(Clone)/";

        /// <summary>Signs in from the sign-in form and opens the main menu.</summary>
        internal static void SignInAndOpenTheMainMenu(string eMail = ServerTestBase.AdminEMail, string password = ServerTestBase.AdminPassword)
        {
            // a test that failed midway may have left the user signed in: the program signs her out, forgetting her
            if (Root.Root.Profile.UserExists.Value && Shown(EMail) == null)
            {
                Core.Core.WindowsManager.HideAll();
                UnityExtensions.NodeSystem.NodesController.GetExistingNode<NodeSystem.Nodes.UI>().Logout(true, null);
            }
            ReachSignInForm();
            SignIn(password, eMail);
            OpenTheMainMenu();
        }

        /// <summary>Signed in: past the tutorial (if it shows), the main menu.</summary>
        internal static void OpenTheMainMenu()
        {
            // the tutorial shows only at the process's first sign-in
            const string Tutorial = "Tutorial_Expand(Clone)/Canvas/ButtonNext";
            Assert.True(FrameLoop.RunUntil(() => Shown(Tutorial) != null || Shown(Overlay + "MainMenuButton") != null, 20),
                "not signed in; shown: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Canvas>().Select(canvas => canvas.transform.root.name).Distinct()));
            if (Shown(Tutorial) != null) Program.Click(Shown(Tutorial));
            // the document that the sign-in opens may close a menu opened before it comes: the button again then
            Assert.True(FrameLoop.RunUntil(() =>
            {
                if (Shown(Menu + "User(Clone)/Name") != null) return true;
                // The button is clicked only while the menu is closed, so a menu just opened is
                // not toggled shut.
                if (Shown("MainMenu(Clone)") == null && Shown(Overlay + "MainMenuButton") is GameObject button) Program.Click(button);
                return false;
            }, 20), "the main menu does not open");
        }

        /// <summary>The main menu's entry with that text.</summary>
        internal static GameObject MenuEntry(string text)
        {
            Reach(Menu + "User(Clone)/Name");
            // It waits until every toggle is interactable, so the click lands.
            Assert.True(FrameLoop.RunUntil(() => Program.Find(Menu.TrimEnd('/')).GetComponentsInChildren<Toggle>().All(toggle => toggle.IsInteractable()), 20), "the main menu is not active");
            // Inactive items and items without a Toggle are skipped; entries match on their Text
            // child.
            foreach (Transform item in Program.Find(Menu.TrimEnd('/')).transform)
                if (item.gameObject.activeInHierarchy && item.GetComponentInChildren<Toggle>() != null && item.Find("Text")?.GetComponent<TMPro.TMP_Text>()?.text == text)
                    return item.gameObject;
            // Assert.Fail throws; the return only satisfies the compiler.
            Assert.Fail("no main menu entry " + text);
            return null;
        }

        /// <summary>From the main menu, signs out and comes back to the full sign-in form, as at the start.</summary>
        internal static void SignOutFromTheMainMenu()
        {
            Assert.True(FrameLoop.RunUntil(() => Interactable("MainMenu(Clone)/Canvas/Exit(Clone)"), 20), "the main menu is not active");
            Program.Click(Program.Find("MainMenu(Clone)/Canvas/Exit(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Interactable("LoginHalf(Clone)/OneColumnPopup(Clone)/Panel/TitledInput(Clone)/Input"), 20));
            Program.Click(Program.Find("LoginHalf(Clone)/Canvas/Cancel(Clone)"));
            ReachSignInForm();
        }

        [Fact]
        public void TheMainMenuOpensTheDocumentsTeamsAndUsersWindowsAndTheDocumentEntryClosesThem()
        {
            SignInAndOpenTheMainMenu();
            // The pairs give an entry's text and the window it opens; both document entries open
            // Documents.
            foreach (var (entry, window) in new[] { ("My documents", "Documents"), ("All documents", "Documents"),
                ("Teammates", "Teammates"), ("My teams", "Teams"), ("Accounts", "Users") })
            {
                Program.Click(MenuEntry(entry));
                Reach(Overlay + window + "(Clone)");
                Assert.True(FrameLoop.RunUntil(() => Shown("MainMenu(Clone)") == null, 20), "the main menu stays over " + window);

                // the overlay's menu button brings the main menu back; its Document entry closes the window
                Program.Click(Reach(Overlay + "MainMenuButton"));
                Program.Click(MenuEntry("Document"));
                Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + window + "(Clone)") == null, 20), "not closed: " + window);
                // The menu is opened again for the next entry, and after the last for signing out.
                Program.Click(Reach(Overlay + "MainMenuButton"));
            }
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void WhenTheServerStopsTheWidgetShowsTheLossAndWhenItComesBackTheProgramSignsInAgain()
        {
            SignInAndOpenTheMainMenu();
            // The server is restarted even when an assert fails, since the other tests in the
            // collection share it.
            fixture.StopServer();
            try
            {
                Assert.True(FrameLoop.RunUntil(() => Shown(Widget) != null && TextOf(Widget) == "Connection lost", 30), "the widget does not show the loss");
                // the menu's server entries go inactive while the server is away
                Assert.True(FrameLoop.RunUntil(() => !Interactable(Menu + "MainMenuButtonIndent0(Clone)[1]"), 20), "the main menu does not show the loss");
            }
            finally
            {
                fixture.StartServer();
            }
            // Online, not just Connected: the user is signed in again.
            Assert.True(FrameLoop.RunUntil(() => Root.Root.ServerConnector.State.Value == ConnectionState.Online, 30), "no sign-in again");
            Assert.True(FrameLoop.RunUntil(() => Interactable(Menu + "MainMenuButtonIndent0(Clone)[1]"), 20), "the main menu does not come back");
            Assert.Equal(ServerTestBase.AdminEMail, Root.Root.Profile.CurrentUserInfo.Value.eMail);
            Assert.Equal("All documents", TextOf(Menu + "MainMenuButtonIndent0(Clone)[1]/Text"));
            SignOutFromTheMainMenu();
        }
    }
}
