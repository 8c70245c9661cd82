using UnityEngine;

namespace UnityTools.UnityRuntime.UI
{
    /// <summary>A UI element that takes part in the layout and receives pointer events, and draws nothing.</summary>
    public class NoGraphicsImage : MonoBehaviour
    {
    }
}
