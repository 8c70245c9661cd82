/*
 * Keeps the render resolution equal to the display resolution whenever the app is not windowed. A
 * hidden object that survives scene loads is created before the first scene and syncs once on
 * Start. After that, Update resyncs only when the fullscreen mode or the display size differs from
 * the last values recorded.
 */
using UnityEngine;

namespace IxvoNo.Utility
{
    public sealed class StandaloneResolutionSync : MonoBehaviour
    {
        int lastDisplayWidth;
        int lastDisplayHeight;
        FullScreenMode lastFullScreenMode;

        /// <summary>
        /// Runs before the first scene loads. The object is hidden and not saved, and
        /// DontDestroyOnLoad keeps it alive across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Create()
        {
            GameObject obj = new GameObject("StandaloneResolutionSync");
            obj.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(obj);
            obj.AddComponent<StandaloneResolutionSync>();
        }

        void Start()
        {
            SyncFullScreenResolution();
        }

        void Update()
        {
            FullScreenMode currentFullScreenMode = Screen.fullScreenMode;
            Resolution currentDisplayResolution = Screen.currentResolution;
            if (lastFullScreenMode == currentFullScreenMode &&
                lastDisplayWidth == currentDisplayResolution.width &&
                lastDisplayHeight == currentDisplayResolution.height)
                return;

            SyncFullScreenResolution();
        }

        /// <summary>
        /// The current state is recorded before any early return, so Update does not retry the same
        /// state. For example, a fullscreen 2560x1440 display rendering at 1920x1080 calls
        /// SetResolution(2560, 1440) with the current mode.
        /// </summary>
        void SyncFullScreenResolution()
        {
            Resolution currentDisplayResolution = Screen.currentResolution;
            lastFullScreenMode = Screen.fullScreenMode;
            lastDisplayWidth = currentDisplayResolution.width;
            lastDisplayHeight = currentDisplayResolution.height;

            // Windowed mode keeps whatever window size it has.
            if (Screen.fullScreenMode == FullScreenMode.Windowed) return;
            
            // Skips a display size that is zero or negative.
            if (currentDisplayResolution.width <= 0 || currentDisplayResolution.height <= 0) return;
            if (Screen.width == currentDisplayResolution.width && Screen.height == currentDisplayResolution.height) return;

            Screen.SetResolution(currentDisplayResolution.width, currentDisplayResolution.height, Screen.fullScreenMode);
            Debug.Log($"Synced fullscreen render resolution to {currentDisplayResolution.width}x{currentDisplayResolution.height}.");
        }
    }
}
