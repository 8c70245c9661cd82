// Stand-in for Unity's Screen, SystemInfo and immediate-mode GUI: nothing is drawn; GUI keeps the boxes
// drawn in the last OnGUI pass so that the host can show their texts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName;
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
