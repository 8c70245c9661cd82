using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using IxvoNo.Common.Promises;
using IxvoNo.Server;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>The application updater at the player's start. Each start is a player of its own, as a user runs it: a
    /// copy of the built player pointed at the stand-in server on a free port, its version named on the server.</summary>
    [Collection("Player")]
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// a fresh folder per test: each test copies its own player, data and cache here.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "IxvoNo.Tests", Guid.NewGuid().ToString("N"));
        private readonly StandInServer server = new StandInServer(ServerState.Load(ServerState.DefaultSeedPath));
        /// <summary>
        /// the copied ServerConfig names port 47800; the constructor rewrites that to this free
        /// port.
        /// </summary>
        private readonly int port = ServerTestBase.FreePort();
        private readonly StringBuilder output = new StringBuilder();
        private string Cache => Path.Combine(folder, "cache");

        public UpdaterTests()
        {
            server.Start(port);
            // the player built beside the tests: <repo>/Player/bin/<configuration>/<framework>
            var framework = new DirectoryInfo(AppContext.BaseDirectory);
            // five parents up from <repo>/tests/IxvoNo.Tests/bin/<configuration>/<framework> is
            // <repo>; the last two names pick the player built with the same configuration and
            // framework.
            var built = Path.Combine(framework.Parent.Parent.Parent.Parent.Parent.FullName, "Player", "bin", framework.Parent.Name, framework.Name);
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(folder, "player", Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // no overwrite: the folder is new, so every copy lands on an empty path.
                File.Copy(file, copy);
            }
            // Edit asserts the old port is in the file first, so a changed default fails here
            // instead of leaving the player on the wrong server.
            Edit("ServerConfig", "47800", port.ToString());
        }

        public void Dispose()
        {
            server.Dispose();
            // an install script that a test started may still be making or removing its mount point there
            for (var tries = 0; Directory.Exists(folder); tries++)
            {
                try { Directory.Delete(folder, true); }
                catch (IOException) when (tries < 50) { System.Threading.Thread.Sleep(200); }
            }
        }

        private void Edit(string asset, string from, string to)
        {
            var path = Path.Combine(folder, "player", "Resources", asset + ".asset.json");
            var text = File.ReadAllText(path);
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        private Process StartPlayer(string versionOnTheServer, string installedIn = null)
        {
            // the server reads its state on its own threads; this is the version the player
            // compares its own with.
            lock (server.State) server.State.sharedSettings["ClientVersion_MacOS"] = versionOnTheServer;
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(folder, "player", "IxvoNo.Player.dll") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // one data folder per server version, so the two starts of a test persist nothing into
            // each other.
            start.Environment["IXVONO_PERSISTENT_DATA_PATH"] = Path.Combine(folder, "data" + versionOnTheServer);
            // the cache is shared by all starts of a test; install.sh, install.log and the
            // installer are looked for here.
            start.Environment["IXVONO_TEMPORARY_CACHE_PATH"] = Cache;
            if (installedIn != null) start.Environment["IXVONO_DATA_PATH"] = installedIn;
            start.Environment["SSL_CERT_FILE"] = server.CertificatePath; // the player's host trusts the server's certificate
            var player = Process.Start(start);
            // both handlers run off the test thread, so the builder is only touched under its
            // lock.
            player.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            player.ErrorDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            // reading both streams as they come keeps a full pipe from stalling the player.
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            return player;
        }

        private string Output() { lock (output) return output.ToString(); }

        /// <summary>Asks the player what it shows until the path is among it; the player stays.</summary>
        private void Shows(Process player, string path)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            // the loop ends at 60 s, once the path is seen, or when the player exits; the asserts
            // below tell which.
            while (!Output().Contains(path) && DateTime.UtcNow < until && !player.HasExited)
            {
                player.StandardInput.WriteLine("show");
                // one second between two asks, cut short when the player quits.
                player.WaitForExit(1000);
            }
            // checked before the path so a quitting player reports its whole output.
            Assert.False(player.HasExited, "the player quit:\n" + Output());
            Assert.Contains(path, Output());
        }

        /// <summary>The player comes to its first form and stays there until it is told to quit.</summary>
        private void GoesOnToTheFirstForm(string versionOnTheServer)
        {
            using var player = StartPlayer(versionOnTheServer);
            try
            {
                Shows(player, "SignUpSignIn(Clone)/OneColumnPopup(Clone)/Panel/LinkButton(Clone)");
                player.StandardInput.WriteLine("quit");
                Assert.True(player.WaitForExit(20000), "the player does not quit");
            }
            finally { if (!player.HasExited) player.Kill(); }
            // checked after the player has quit, so the whole of its output is in.
            Assert.DoesNotContain("updating client", Output());
            Assert.False(File.Exists(Path.Combine(Cache, "install.sh")));
        }

        [Fact]
        public void WithTheSameVersionOnTheServerOrTheAutoUpdateFlagOffThePlayerGoesOnToTheFirstForm()
        {
            GoesOnToTheFirstForm("1.0.0");
            // the second start reads the copied ClientConfig with the flag off, so a newer server
            // version must not start an update.
            Edit("ClientConfig", "\"AutoUpdateClient\": true", "\"AutoUpdateClient\": false");
            GoesOnToTheFirstForm("1.0.1");
        }

        [Fact]
        public void WithAnotherVersionOnTheServerThePlayerWritesItsInstallScriptStartsItAndQuits()
        {
            // the player is not in /Applications: the script copies it there and opens it (macOS tools; here it stops at
            // the copy, but sh runs it: its log is written)
            int id;
            using (var player = StartPlayer("1.0.1"))
            {
                id = player.Id;
                // a killed player fails the exit-code check below with its output.
                if (!player.WaitForExit(60000)) player.Kill();
                Assert.True(player.HasExited && player.ExitCode == 0, "the player does not quit:\n" + Output());
            }
            Assert.Contains("updating client 1.0.0 to 1.0.1", Output());
            var script = File.ReadAllText(Path.Combine(Cache, "install.sh"));
            // the script is given the quitting player's process id.
            Assert.Contains("OLD_PID=" + id, script);
            Assert.Contains("/usr/bin/open -n \"/Applications/" + Path.GetFileName(folder) + "\"", script); // the player's folder's
            // the script runs on after the player quits; its log may take up to 10 s to appear.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!File.Exists(Path.Combine(Cache, "install.log")) && DateTime.UtcNow < until) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(Cache, "install.log")), "sh did not run the script");
        }

        [Fact]
        public void InstalledInApplicationsWithAnotherVersionOnTheServerThePlayerDownloadsTheInstallerAndItsRestartStartsIt()
        {
            // the updater rejects once the installer is downloaded and its script written: the welcome screen offers the
            // restart, which starts the script (hdiutil: macOS tools; here sh stops there, but runs it: its log is written)
            int id;
            using (var player = StartPlayer("1.0.1", "/Applications/IxvoNo.app/Contents"))
            {
                id = player.Id;
                try
                {
                    Shows(player, "RootForForms(Clone)/Forms/WelcomeScreen(Clone)/ButtonIxvoNoRestartFloat(Clone)");
                    // the update takes the place of the sign-in form.
                    Assert.DoesNotContain("SignUpSignIn(Clone)", Output());
                    player.StandardInput.WriteLine("click RootForForms(Clone)/Forms/WelcomeScreen(Clone)/ButtonIxvoNoRestartFloat(Clone)");
                    Assert.True(player.WaitForExit(20000) && player.ExitCode == 0, "the player does not quit:\n" + Output());
                }
                finally { if (!player.HasExited) player.Kill(); }
            }
            // named after the installed version 1.0.0, while its bytes are the server's 1.0.1
            // installer.
            var installer = Path.Combine(Cache, "installer_1.0.0.dmg");
            lock (server.State) Assert.Equal(server.State.files["installer/IxvoNo-1.0.1.dmg"], File.ReadAllBytes(installer));
            var script = File.ReadAllText(Path.Combine(Cache, "install.sh"));
            Assert.Contains("OLD_PID=" + id, script);
            Assert.Contains("/usr/bin/hdiutil attach -mountpoint", script);
            Assert.Contains("-nobrowse -readonly \"" + installer + "\"", script);
            Assert.Contains("OLD_APP=\"/Applications/IxvoNo.app\"", script);
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!File.Exists(Path.Combine(Cache, "install.log")) && DateTime.UtcNow < until) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(Cache, "install.log")), "sh did not run the script");
        }

        [Fact]
        public void TheDownloadBranchRefusesAnHttpLinkOnTheServer()
        {
            // (taken when the program runs from /Applications) the download never starts from a non-https link: here the
            // server's http one of the bundles host
            string link = null;
            // this test runs in the test process, not in a started player.
            Root.Root.Data.Settings.GetShared("BundlesURL_Production_Standalone").Done(value => link = value);
            Assert.True(FrameLoop.RunUntil(() => link != null, 20), "no link");
            Assert.StartsWith("http://", link);
            var updater = (IxvoNo.Common.ApplicationUpdater)Core_old.GetApplicationUpdater();
            bool? refused = null;
            // Console.Error is swapped to catch the refusal's message and restored in finally so
            // later tests log as usual.
            var error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                // the method is private and found by name, so renaming it fails only when this
                // test runs.
                var download = (IPromise<string>)typeof(IxvoNo.Common.ApplicationUpdater).GetMethod("DownloadNewVersion", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(updater, new object[] { "BundlesURL_Production_Standalone", "dmg" });
                download.Done(_ => refused = false).Fail(_ => refused = true);
                Assert.True(FrameLoop.RunUntil(() => refused.HasValue, 20), "no answer");
            }
            finally { Console.SetError(error); }
            Assert.True(refused);
            Assert.Contains("refusing non-https installer download URL", log.ToString());
        }
    }
}
