// Stand-in for Unity's Screen, SystemInfo and immediate-mode GUI: nothing is drawn; GUI keeps the boxes
// drawn in the last OnGUI pass so that the host can show their texts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>The window's size and mode; SetResolution changes them (there is no real window).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    /// <summary>This machine's description; the graphics device is the null device of a player run without graphics.</summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static int graphicsDeviceVendorID => 0;
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static int maxTextureSize => 16384;
        public static bool supportsShadows => false;
    }

    /// <summary>The clipboard of the immediate-mode GUI, kept in memory.</summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    /// <summary>There is no window, so the cursor image goes nowhere.</summary>
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class GUI
    {
        private static readonly List<string> boxes = new List<string>();
        private static int boxesFrame = -1;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>The texts of the boxes drawn in the latest frame.</summary>
        public static IReadOnlyList<string> DrawnBoxes => boxesFrame == Time.frameCount ? boxes : Array.Empty<string>();

        public static void Box(Rect position, string text)
        {
            if (boxesFrame != Time.frameCount) { boxes.Clear(); boxesFrame = Time.frameCount; }
            boxes.Add(text);
        }
    }
}
