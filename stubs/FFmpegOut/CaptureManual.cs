// Stand-in for FFmpegOut's CaptureManual: no video encoder is rebuilt. Each frame it is given is written as a PNG
// file (frame_00000.png, ...) in a capture folder under the persistent data path; FinishCapture packs the frame
// sequence into one zip file, in place of the video, and returns its path.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace FFmpegOut
{
    public class CaptureManual : MonoBehaviour
    {
        private float frameRate = 30;
        private string folder;
        private int frameCount;

        public void SetFrameRate(float frameRate) => this.frameRate = frameRate;

        public void CreateFrame(Texture2D frame)
        {
            if (folder == null)
            {
                folder = Path.Combine(Application.persistentDataPath, "Capture", DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"));
                Directory.CreateDirectory(folder);
                frameCount = 0;
            }
            File.WriteAllBytes(Path.Combine(folder, $"frame_{frameCount++:D5}.png"), frame.EncodeToPNG());
        }

        /// <summary>The frames so far, at the frame rate set, as one file; the next frame starts a new capture.</summary>
        public string FinishCapture()
        {
            if (folder == null) throw new InvalidOperationException("no frame was captured");
            File.WriteAllText(Path.Combine(folder, "capture.txt"), frameRate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var result = folder + ".zip";
            ZipFile.CreateFromDirectory(folder, result);
            folder = null;
            return result;
        }
    }
}
