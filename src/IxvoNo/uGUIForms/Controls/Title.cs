/*
 * A heading control whose title field is the base class's main text label; Initialize does
 * nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class Title : Base
    {
        public TMP_Text title;

        protected override TMP_Text MainTextLabel { get { return title; } }

        public void Initialize()
        {
            
        }
    }
}
