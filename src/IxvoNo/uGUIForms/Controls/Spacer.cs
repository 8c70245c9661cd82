/*
 * Layout filler whose only setting is the minimum height of its LayoutElement.
 */
using UnityEngine.UI;
using TMPro;

namespace IxvoNo.uGUIForms.Controls
{
    public class Spacer : Base
    {
        public LayoutElement layoutElementComponent;

        protected override TMP_Text MainTextLabel => null;

        public void Initialize(int height)
        {
            layoutElementComponent.minHeight = height;
        }
    }
} 
