/*
 * A layout component tagged with a resources path that exposes one menu button.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    [ResourcesPath("UI/Layouts/MinimizableList")]
    public class MinimizableList : Base
    {
        public Button menuButton;
    }
}
