/*
 * A popup layout with a single vertical layout panel, tagged with a resources path.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    [ResourcesPath("UI/Layouts/OneColumnPopup")]
    public class OneColumnPopup : BasePopup
    {
        public VerticalLayoutGroup panel;
    }
}
