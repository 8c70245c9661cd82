/*
 * A popup layout with left and right vertical layout panels, tagged with a resources path.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    [ResourcesPath("UI/Layouts/TwoColumnPopup")]
    public class TwoColumnPopup : BasePopup
    {
        public VerticalLayoutGroup leftPanel;
        public VerticalLayoutGroup rightPanel;
    }
}
