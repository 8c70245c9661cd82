/*
 * A text control whose main label, as read by the base class, is the assigned label.
 */
using TMPro;
namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class DialogueText : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text label;

        protected override TMP_Text MainTextLabel => label;
    }
}
