/*
 * A button with a mode that is written to the required Animator's integer parameter "Mode". The
 * current selection transition is then re-run, not instantly, so the visuals refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
    [RequireComponent(typeof(Animator))]
    public class MultimodeButton : Button
    {
        /// <summary>
        /// The enum order sets the animator values Normal 0, Selected 1 and Delete 2.
        /// </summary>
        public enum Mode
        {
            Normal,
            Selected,
            Delete
        }

        public Mode mode { get; private set; }

        public void SetMode(Mode mode)
        {
            this.mode = mode;

            animator.SetInteger("Mode", (int)mode);

            DoStateTransition(currentSelectionState, false);
        }
    }
}
