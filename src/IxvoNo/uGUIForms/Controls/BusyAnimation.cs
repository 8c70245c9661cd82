/*
 * A busy indicator with no label: SetLabel calls do nothing, and SetActive toggles its GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class BusyAnimation : Base
    {
        protected override TMP_Text MainTextLabel => null;

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }
    }
}
