using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.Common {
    public class ApplicationUpdater : MonoBehaviour, IApplicationUpdater {

        class ShellCommand {
            public string fileName;
            public string arguments;
        }

        private ShellCommand[] commandsToStartInstaller;

        public IPromise CheckThatMyAppVersionIsRecent() {
            if (!Core_old.GetConfiguration().GetAutoUpdateClientFlag()) { return Deferred.Resolved(); }
            if (Root.Root.LocalCache.Typed.TryLoad<TestTools>(out var testTools) && !testTools.enableAutoupdateInBuild) { 
                Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.nav_help_test_kit_no_access);
                return Deferred.Resolved();
            }
            Deferred deferred = new Deferred();
            Root.Root.Data.Settings.GetShared(Core_old.GetConfiguration().GetSettingsKeyForMacOSVersionAvailableCheck())
                .Done(ver => {
                    if (string.IsNullOrEmpty(ver) || (Root.Root.GlobalConfig.appVersion.Equals(ver))) { deferred.Resolve(); return; } 
                    
                    Common.LogHelper.Collector.LogInfo(this, "updating client " + Root.Root.GlobalConfig.appVersion + " to " + ver);
                    string appPath = Application.dataPath;
                    string pathToOldAppFolder = Path.GetDirectoryName(appPath);
                    string appFolderName = pathToOldAppFolder.Substring(pathToOldAppFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    int currentProcessId = Process.GetCurrentProcess().Id;
                    
                    if (!appPath.StartsWith("/Applications")) {
                        var scriptPath = Path.Combine(Application.temporaryCachePath, "install.sh");
                        var logPath = Path.Combine(Application.temporaryCachePath, "install.log");
                        if (File.Exists(scriptPath)) { File.Delete(scriptPath); }
                        using (StreamWriter writer = new StreamWriter(scriptPath)) {
                            var targetPath = Path.Combine("/Applications", appFolderName);
                            writer.WriteLine("set -e");
                            writer.WriteLine("exec > \"{0}\" 2>&1", logPath);
                            writer.WriteLine("echo 'Expand updater started at '$(date)");
                            writer.WriteLine("OLD_PID={0}", currentProcessId);
                            writer.WriteLine("i=0");
                            writer.WriteLine("while kill -0 \"$OLD_PID\" 2>/dev/null && [ \"$i\" -lt 120 ]; do sleep 0.5; i=$((i + 1)); done");
                            writer.WriteLine("if kill -0 \"$OLD_PID\" 2>/dev/null; then echo \"old app process still running after wait: $OLD_PID\" >&2; exit 1; fi");
                            if (!Directory.Exists(targetPath)) {
                                writer.WriteLine("/usr/bin/ditto \"{0}\" \"{1}\"", pathToOldAppFolder, targetPath);
                                writer.WriteLine("/usr/bin/xattr -dr com.apple.quarantine \"{0}\" || true", targetPath);
                            }
                            writer.WriteLine("/System/Library/Frameworks/CoreServices.framework/Frameworks/LaunchServices.framework/Support/lsregister -f \"{0}\" || true", targetPath);
                            writer.WriteLine("/usr/bin/open -n \"{0}\"", targetPath);
                        }
                        commandsToStartInstaller = new[] {
                            new ShellCommand {
                                fileName = "sh",
                                arguments = "\"" + scriptPath + "\"",
                            }   
                        };
                        CloseApplicationAndStartInstaller();
                        return;
                    }
                    
                    DownloadNewVersion(Core_old.GetConfiguration().GetSettingsKeyForMacOSVersionDownloadLink(), "dmg").Done(installerPath => {
                        var installDirectory = Path.GetDirectoryName(installerPath);
                        var scriptPath = Path.Combine(installDirectory, "install.sh");
                        var logPath = Path.Combine(installDirectory, "install.log");
                        var mountPoint = Path.Combine(installDirectory, ("expand-dmg-mnt-" + Guid.NewGuid().ToString("N")));
                        if (File.Exists(scriptPath)) { File.Delete(scriptPath); }
                        using (StreamWriter writer = new StreamWriter(scriptPath)) {
                            writer.WriteLine("set -e");
                            writer.WriteLine("exec > \"{0}\" 2>&1", logPath);
                            writer.WriteLine("echo 'Expand updater started at '$(date)");
                            writer.WriteLine("OLD_PID={0}", currentProcessId);
                            writer.WriteLine("i=0");
                            writer.WriteLine("while kill -0 \"$OLD_PID\" 2>/dev/null && [ \"$i\" -lt 120 ]; do sleep 0.5; i=$((i + 1)); done");
                            writer.WriteLine("if kill -0 \"$OLD_PID\" 2>/dev/null; then echo \"old app process still running after wait: $OLD_PID\" >&2; exit 1; fi");
                            writer.WriteLine("cleanup() {{ /usr/bin/hdiutil detach \"{0}\" || true; /bin/rmdir \"{0}\" || true; }}", mountPoint);
                            writer.WriteLine("trap cleanup EXIT");
                            writer.WriteLine("/bin/mkdir -p \"{0}\"", mountPoint);
                            writer.WriteLine("/usr/bin/hdiutil attach -mountpoint \"{0}\" -nobrowse -readonly \"{1}\"", mountPoint, installerPath);
                            writer.WriteLine("NEW_APP=$(find \"{0}\" -maxdepth 1 -type d -name '*.app' | head -n 1)", mountPoint);
                            writer.WriteLine("if [ -z \"$NEW_APP\" ]; then echo 'no .app in DMG' >&2; exit 1; fi");
                            writer.WriteLine("OLD_APP=\"{0}\"", pathToOldAppFolder);
                            writer.WriteLine("STAGED_APP=\"$OLD_APP.updater-new\"");
                            writer.WriteLine("BACKUP_APP=\"$OLD_APP.updater-old\"");
                            writer.WriteLine("/bin/rm -rf \"$STAGED_APP\" \"$BACKUP_APP\"");
                            writer.WriteLine("/usr/bin/ditto \"$NEW_APP\" \"$STAGED_APP\"");
                            writer.WriteLine("/usr/bin/xattr -dr com.apple.quarantine \"$STAGED_APP\" || true");
                            writer.WriteLine("if [ ! -d \"$STAGED_APP/Contents\" ]; then echo 'staged app is missing Contents' >&2; exit 1; fi");
                            writer.WriteLine("/bin/mv \"$OLD_APP\" \"$BACKUP_APP\"");
                            writer.WriteLine("if ! /bin/mv \"$STAGED_APP\" \"$OLD_APP\"; then /bin/mv \"$BACKUP_APP\" \"$OLD_APP\" || true; exit 1; fi");
                            writer.WriteLine("/bin/rm -rf \"$BACKUP_APP\"");
                            writer.WriteLine("/System/Library/Frameworks/CoreServices.framework/Frameworks/LaunchServices.framework/Support/lsregister -f \"$OLD_APP\" || true");
                            writer.WriteLine("/bin/rm -f \"{0}\"", installerPath);
                            writer.WriteLine("/usr/bin/open -n \"$OLD_APP\"");
                        }
                        commandsToStartInstaller = new[] {
                            new ShellCommand { 
                                fileName = "sh", 
                                arguments = "\"" + scriptPath + "\""
                            },
                        };
                        deferred.Reject(); // dirty, something is locking previous version folder, so just finish your work and patch will start right away
                    }).Fail(() => deferred.Resolve());
                }).Fail(() => deferred.Resolve());
            return deferred;
        }

        private IPromise<string> DownloadNewVersion(string urlSettingId, string fileExtension) {
            var def = new Deferred<string>();
            Root.Root.Data.Settings.GetShared(urlSettingId).Done(downloadURL => {
                if (string.IsNullOrEmpty(downloadURL)) { def.Reject(); return; }
                if (!downloadURL.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                    // an http:// installer source is an integrity risk even with
                    // local signature checks, and a plaintext one is worse.
                    Common.LogHelper.Collector.LogError(this, "refusing non-https installer download URL");
                    def.Reject();
                    return;
                }
                DownloadFile(downloadURL, fileExtension).Done(filePath => { def.Resolve(filePath);}).Fail(() => def.Reject());
            }).Fail(()=>def.Reject());
            return def;
        }

        private IPromise<string> DownloadFile(string downloadURL, string fileExtension) {
            var def = new Deferred<string>();
            Core_old.GetWebDownloader().DownloadFileBinary(downloadURL).Done(bytes => {
                var installerName = "installer_" + Root.Root.GlobalConfig.appVersion + "." + fileExtension;
                var filePath = Path.Combine(Application.temporaryCachePath, installerName);
                Root.Root.FileSystemIO.SaveFile(bytes, filePath, true).Done(() => {
                    if (VerifyDownloadedInstaller(filePath)) {
                        def.Resolve(filePath);
                    } else {
                        // never let a bad binary sit in (or run from) the cache.
                        try {
                            File.Delete(filePath);
                        } catch (Exception cleanUpException) {
                            Common.LogHelper.Collector.LogException(cleanUpException);
                        }
                        Common.LogHelper.Collector.LogError(this, "installer signature verification FAILED; aborting update");
                        def.Reject();
                    }
                }).Fail(()=>def.Reject());
            }).Fail(()=>def.Reject());
            return def;
        }

        // local integrity gate for the freshly downloaded installer, run
        // before it is ever executed.
        private bool VerifyDownloadedInstaller(string filePath) {
            if (!Core_old.GetConfiguration().GetVerifyInstallerSignatureFlag()) {
                Common.LogHelper.Collector.LogInfo(this, "installer signature verification disabled by client config");
                return true;
            }
#if UNITY_STANDALONE_WIN
            return VerifyWindowsAuthenticode(filePath, Core_old.GetConfiguration().GetWindowsSignerThumbprint());
#elif UNITY_STANDALONE_OSX
            return VerifyMacOsSignature(filePath, Core_old.GetConfiguration().GetMacOSInstallerTeamId());
#else
            return true;
#endif
        }

        // Windows Authenticode check against the pinned signer certificate
        // thumbprint. uses PowerShell's Get-AuthenticodeSignature, ships with
        // every modern Windows. Status must be 'Valid' and, when a thumbprint
        // is pinned, the signer's SHA1 thumbprint must match it exactly.
        private bool VerifyWindowsAuthenticode(string filePath, string expectedThumbprint) {
            var escapedPath = filePath.Replace("'", "''");
            var script = "$ErrorActionPreference='Stop';" +
                         "$s = Get-AuthenticodeSignature -LiteralPath '" + escapedPath + "';" +
                         "if ($s.Status -ne 'Valid') { exit 2 };" +
                         "if ($null -eq $s.SignerCertificate) { exit 3 };" +
                         "Write-Output $s.SignerCertificate.Thumbprint";
            var exit = RunProcess("powershell", "-NoProfile -NonInteractive -Command \"" + script + "\"", out var output);
            if (exit != 0) {
                Common.LogHelper.Collector.LogError(this, "Authenticode check failed (exit " + exit + ")");
                return false;
            }
            if (string.IsNullOrEmpty(expectedThumbprint)) {
                // nothing pinned: a valid signature from any publisher still beats unverified execution.
                Common.LogHelper.Collector.LogWarning(this, "no Windows signer thumbprint pinned; accepting any valid signature");
                return true;
            }
            var actual = (output ?? string.Empty).Trim();
            var expected = expectedThumbprint.Replace(" ", string.Empty).Trim();
            var thumbprintMatches = string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
            if (!thumbprintMatches) {
                Common.LogHelper.Collector.LogError(this, "installer signer thumbprint does not match the pinned value");
            }
            return thumbprintMatches;
        }

        // macOS code-signature + notarization check before the DMG is mounted
        // or its .app executed. codesign validates the hardened signature,
        // spctl (Gatekeeper) validates that it carries a notarization ticket,
        // and the pinned Team ID is matched when one is configured.
        private bool VerifyMacOsSignature(string filePath, string expectedTeamId) {
            if (RunProcess("/usr/bin/codesign", "--verify --strict \"" + filePath + "\"", out _) != 0) {
                Common.LogHelper.Collector.LogError(this, "codesign --verify failed on installer");
                return false;
            }
            if (RunProcess("/usr/sbin/spctl", "--assess --type open --context context:primary-signature \"" + filePath + "\"", out _) != 0) {
                Common.LogHelper.Collector.LogError(this, "spctl notarization assessment failed on installer");
                return false;
            }
            if (string.IsNullOrEmpty(expectedTeamId)) {
                Common.LogHelper.Collector.LogWarning(this, "no macOS Team ID pinned; accepting any valid+notarized signature");
                return true;
            }
            RunProcess("/usr/bin/codesign", "-dvv \"" + filePath + "\"", out var details);
            const string teamAnchor = "TeamIdentifier=";
            var anchorIndex = (details ?? string.Empty).IndexOf(teamAnchor, StringComparison.Ordinal);
            var actualTeamId = anchorIndex >= 0
                ? details.Substring(anchorIndex + teamAnchor.Length).Split('\n', '\r')[0].Trim()
                : string.Empty;
            var teamMatches = string.Equals(actualTeamId, expectedTeamId.Trim(), StringComparison.Ordinal);
            if (!teamMatches) {
                Common.LogHelper.Collector.LogError(this, "installer TeamIdentifier does not match the pinned value");
            }
            return teamMatches;
        }

        // small blocking process runner for the verification helpers above.
        // the verify call happens once before install, so a brief blocking
        // wait on a security tool is acceptable. always disposes the process.
        private int RunProcess(string fileName, string arguments, out string combinedOutput) {
            combinedOutput = string.Empty;
            try {
                var startInfo = new ProcessStartInfo(fileName, arguments) {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (var process = Process.Start(startInfo)) {
                    var stdOutTask = process.StandardOutput.ReadToEndAsync();
                    var stdErrTask = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(30000)) {
                        try { process.Kill(); } catch { }
                        return -1;
                    }
                    combinedOutput = (stdOutTask.Result ?? string.Empty) + "\n" + (stdErrTask.Result ?? string.Empty);
                    return process.ExitCode;
                }
            } catch (Exception exception) {
                Common.LogHelper.Collector.LogException(exception);
                return -1;
            }
        }

        public void CloseApplicationAndStartInstaller() {
            try {
                for (var i = 0; i < commandsToStartInstaller.Length; i++) {
                    var process = new Process();
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = commandsToStartInstaller[i].fileName;
                    process.StartInfo.Arguments = commandsToStartInstaller[i].arguments;
                    process.Start();
                }
            }
            catch (Exception exception) {
                Common.LogHelper.Collector.LogException(exception);
            }
            finally {
                Application.Quit();
            }
        }

    }
}
