// Stand-in for UnityEngine.Video: video is not decoded here, so a player never becomes prepared and a clip has
// the size it was given.
using System;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public uint width { get; internal set; }
        public uint height { get; internal set; }
    }

    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public enum VideoSource { VideoClip = 0, Url = 1 }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        /// <summary>
        /// Always false here; in Unity it turns true once Prepare has finished.
        /// </summary>
        public bool isPrepared => false;

        /// <summary>Never raised: no video plays.</summary>
        public event EventHandler loopPointReached
        {
            add { }
            remove { }
        }

        /// <summary>Asks for nothing: there is no video decoding here, so the player never becomes prepared.</summary>
        public void Prepare() { }

        /// <summary>Never prepared, so never played: there is no video decoding here.</summary>
        public void Play() { }
    }
}
