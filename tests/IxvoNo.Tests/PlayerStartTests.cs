using System;
using System.Collections.Generic;
using System.IO;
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
        private readonly StandInServer server = new StandInServer(ServerState.Load(ServerState.DefaultSeedPath));
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "IxvoNo.Tests", Guid.NewGuid().ToString("N"));
        private readonly HashSet<GameObject> before = new HashSet<GameObject>(RootObjects());

        public PlayerFixture()
        {
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", dataPath);
            int port = ServerTestBase.FreePort();
            server.Start(port);
            var serverConfig = Resources.Load<ClientConfig>("ClientConfig").GetServerConfig();
            serverConfig.socketServers[0].extPort = (ushort)port;
            serverConfig.webSocketServers[0].extPort = (ushort)port;
            Program.LoadFirstScene();
        }

        private static IEnumerable<GameObject> RootObjects()
        {
            foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>(true))
                if (transform.parent == null) yield return transform.gameObject;
        }

        public void Dispose()
        {
            foreach (var gameObject in new List<GameObject>(RootObjects()))
                if (!before.Contains(gameObject)) UnityEngine.Object.Destroy(gameObject);
            server.Dispose();
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", null);
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }

    public class PlayerStartTests : IClassFixture<PlayerFixture>
    {
        private const string Login = "LoginFull(Clone)/OneColumnPopup(Clone)/Panel/";
        private const string EMail = Login + "TitledInput(Clone)/Input", Password = Login + "TitledInput(Clone)[1]/Input";
        private const string Accept = "LoginFull(Clone)/Canvas/Accept(Clone)";

        /// <summary>The active object at the path, or null.</summary>
        private static GameObject Shown(string path)
        {
            try { return Program.Find(path); }
            catch (ArgumentException) { return null; }
        }

        private static GameObject Reach(string path)
        {
            Assert.True(FrameLoop.RunUntil(() => Shown(path) != null, 20), "not shown: " + path);
            return Shown(path);
        }

        private static string TextOf(string path)
        {
            var shown = Reach(path);
            var tmpText = shown.GetComponent<TMPro.TMP_Text>();
            return tmpText != null ? tmpText.text : shown.GetComponent<Text>().text;
        }

        private static bool Interactable(string path) => Shown(path)?.GetComponentInChildren<Selectable>()?.IsInteractable() == true;

        private static void ReachSignInForm() =>
            Assert.True(FrameLoop.RunUntil(() => Root.Root.ServerConnector.State.Value == ConnectionState.Connected
                && Interactable(EMail) && Interactable(Password), 20), "the sign-in form's inputs are not active");

        private static void SignIn(string password)
        {
            Program.Type(Reach(EMail), ServerTestBase.AdminEMail);
            Program.Type(Reach(Password), password);
            Assert.True(FrameLoop.RunUntil(() => Interactable(Accept), 5), "Accept is not clickable");
            Program.Click(Program.Find(Accept));
        }

        [Fact]
        public void TheProgramStartsConnectsAndShowsTheSignInForm()
        {
            ReachSignInForm();
            Assert.Equal("E-mail", TextOf(Login + "TitledInput(Clone)/Title"));
            Assert.Equal("Password", TextOf(Login + "TitledInput(Clone)[1]/Title"));
        }

        [Fact]
        public void SigningInShowsTheMainMenuWithTheUsersNameAndSigningOutShowsTheSignInFormAgain()
        {
            ReachSignInForm();
            SignIn("wrong");
            Reach(Login + "TitledButton(Clone)/Button"); // the user is not found: the reset-password offer
            Assert.NotNull(Shown(EMail));

            SignIn(ServerTestBase.AdminPassword);
            Program.Click(Reach("Tutorial_Expand(Clone)/Canvas/ButtonNext"));
            Program.Click(Reach("Canvas/WindowsManager(Clone)/MainMenuButton"));
            Assert.Equal("Ada Admin", TextOf("MainMenu(Clone)/Canvas/LeftPanel/Items/User(Clone)/Name"));

            // Signing out shows the sign-in form for the last user; its Cancel (another user) the full form, as at the start.
            Program.Click(Program.Find("MainMenu(Clone)/Canvas/Exit(Clone)"));
            Assert.Equal("Ada Admin", TextOf("LoginHalf(Clone)/OneColumnPopup(Clone)/Panel/User(Clone)/Name"));
            Assert.True(FrameLoop.RunUntil(() => Interactable("LoginHalf(Clone)/OneColumnPopup(Clone)/Panel/TitledInput(Clone)/Input"), 20));
            Assert.Null(Shown("MainMenu(Clone)"));
            Program.Click(Program.Find("LoginHalf(Clone)/Canvas/Cancel(Clone)"));
            ReachSignInForm();
        }
    }
}
