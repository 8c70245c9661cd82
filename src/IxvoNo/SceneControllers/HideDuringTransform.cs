using UnityEngine;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// Wrapper component that hides specified renderers when a product is selected or being transformed.
    /// </summary>
    [AddComponentMenu("")]
    public class HideDuringTransform : MonoBehaviour
    {
        /// <summary>
        /// Each flag opts these renderers into hiding for one kind of interaction; all default to
        /// true.
        /// </summary>
        public Renderer[] renderersToHide;
        public bool hideOnSelection = true;
        public bool hideOnMove = true;
        public bool hideOnRotate = true;
        public bool hideOnScale = true;
    }
}
