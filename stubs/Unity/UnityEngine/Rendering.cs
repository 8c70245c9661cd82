// Stand-in for the render pipeline (SRP core and HDRP): cameras "render" once a frame in the frame loop, drawing
// nothing; the end-of-render event is raised for each as the pipeline raises it.
using System;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public enum GraphicsDeviceType { Null = 4 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, Transparent = 3000, Overlay = 4000 }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering = (context, camera) => { };

        internal static void RenderCameras()
        {
            foreach (var camera in Camera.all.ToArray())
                if (camera && camera.enabled && camera.gameObject.activeInHierarchy)
                    endCameraRendering(default, camera);
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>HDRP's per-camera settings; the stand-in keeps the ones the code copies.</summary>
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public Color backgroundColorHDR = Color.black;

        /// <summary>
        /// Only the background colour is copied here, while HDRP's CopyTo copies all of the
        /// camera's settings.
        /// </summary>
        public void CopyTo(HDAdditionalCameraData data) => data.backgroundColorHDR = backgroundColorHDR;
    }

    /// <summary>HDRP's material helpers; the stand-in's materials need no keywords set up.</summary>
    public static class HDMaterial
    {
        public static void ValidateMaterial(Material material) { }
    }
}
