/*
 * Forwards clicks on its button to the action passed to Init; it has no main text label.
 */
using System; 
using TMPro;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class UngroupButtonHandler : Base
    {
        public Button UngroupButton;

        protected override TMP_Text MainTextLabel { get { return null; } }

        public void Init(Action onUngroupButton)
        {
            UngroupButton.onClick.AddListener(() => { onUngroupButton(); });
        }
    }
}
