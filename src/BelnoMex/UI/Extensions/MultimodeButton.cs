/*
 * Button with a three-value mode (Normal 0, Selected 1, Delete 2) written to its Animator's
 * integer parameter Mode. It then replays the current selection-state transition, not instantly,
 * so the visuals follow the new mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.Extensions
{
    [RequireComponent(typeof(Animator))]
    public class MultimodeButton : Button
    {
        public enum Mode
        {
            Normal, Selected, Delete
        }

        public Mode CurrentMode { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            SetMode(Mode.Normal);
        }

        public void SetMode(Mode mode)
        {
            CurrentMode = mode;

            if (animator != null)
                animator.SetInteger("Mode", (int) mode);

            DoStateTransition(currentSelectionState, false);
        }
    }
}
