/*
 * A popup layout with one vertical layout panel, tagged with its own resources path.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    [ResourcesPath("UI/Layouts/SelectorPopup")]
    public class SelectorPopup : BasePopup
    {
        public VerticalLayoutGroup panel;
    }
}
