/*
 * An input field with a mode that is written to the required Animator's integer parameter "Mode".
 * The current selection transition is then re-run, not instantly, to refresh the visuals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
    [RequireComponent(typeof(Animator))]
    public class MultimodeInput : InputField
    {
        /// <summary>
        /// The enum order sets the animator values: Normal is 0 and Warning is 1.
        /// </summary>
        public enum Mode
        {
            Normal,
            Warning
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
