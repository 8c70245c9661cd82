/*
 * Defines an empty MonoBehaviour base for layouts and a popup layout that exposes background and
 * border images.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    public abstract class Base : MonoBehaviour
    {
    }

    public class BasePopup : Base
    {
        public Image background;
        public Image border;
    }
}
