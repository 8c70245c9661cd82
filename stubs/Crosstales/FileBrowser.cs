// Stand-in for Crosstales.FB.FileBrowser: the native file dialog. As in the dialog, the user names the
// file: the dialog's title goes to standard output and the path is the next line of standard input
// (an empty line cancels, as closing the dialog does).
using System;
using System.IO;

namespace Crosstales.FB
{
    public class FileBrowser
    {
        public static FileBrowser Instance { get; } = new FileBrowser();

        public bool AllowSyncCalls { get; set; }

        public string OpenSingleFile(string title, string directory, string defaultName, params string[] extensions)
        {
            var path = Ask("open", title, directory, extensions);
            return path != null && File.Exists(path) ? path : "";
        }

        /// <summary>
        /// This stub ignores defaultName; the Crosstales dialog offers it as the starting file
        /// name.
        /// </summary>
        public string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            var path = Ask("save", title, directory, extensions);
            if (string.IsNullOrEmpty(path)) return "";
            if (extensions.Length > 0 && !string.IsNullOrEmpty(extensions[0]) && Path.GetExtension(path) == "")
                path += "." + extensions[0];
            return path;
        }

        private static string Ask(string kind, string title, string directory, string[] extensions)
        {
            Console.Out.WriteLine($"[file dialog: {kind}] {title} ({string.Join(", ", extensions)}) in {directory}:");
            var line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) return "";
            line = line.Trim();
            return Path.IsPathRooted(line) ? line : Path.Combine(directory, line);
        }
    }
}
