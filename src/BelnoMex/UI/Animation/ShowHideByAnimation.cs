/*
 * Drives show and hide through Animator triggers and a Visible bool. Each transition's Deferred
 * resolves when the animation reports OnShown or OnHidden through OnAnimationEvent. A three-state
 * field tracks which transition is in flight. Repeating the same request returns the pending
 * promise. The opposite request rejects it with OperationCanceledException and starts a new one. A
 * timer started with each request forces the transition to end, with an error log, if no event
 * arrives within the timeout.
 */
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using BelnoMex.Common.Animations;
using BelnoMex.UI.WindowParts;
using System;
using UnityEngine;
using AnimationEventListener = BelnoMex.Common.Animations.IAnimationListener;
using AnimationEventTypes = BelnoMex.Common.Animations.AnimationEventTypes;

namespace BelnoMex.UI.Animation
{
    [RequireComponent(typeof(Animator))]
    public class ShowHideByAnimation : ShowHideAnimator, AnimationEventListener
    {
        [SerializeField] private Animator animator;
        /// <summary>
        /// Seconds a transition may wait for its animation event before it is forced to finish.
        /// </summary>
        [SerializeField] private float fallbackResolveByTimeoutSeconds = 3;

        private enum States { Showing, Hiding, Idle }
        private States state = States.Idle;

        /// <summary>
        /// Promise of the transition in flight; it is set to null when that transition ends, so it
        /// is null while Idle.
        /// </summary>
        private Deferred promise;

        public override IPromise Show()
        {
            if (state == States.Showing) return promise;

            // The hide's promise is rejected before it is replaced, so whoever awaits the hide
            // sees a cancel instead of waiting forever.
            if (state == States.Hiding) promise.Reject(new OperationCanceledException());

            promise = new Deferred();
            ShowNow();

            ResolveByTimeout(promise);
            return promise;
        }

        private void ShowNow()
        {
            EnableGameObject();
            state = States.Showing;
            animator.SetTrigger(AnimatorParameterNames.Trigger.Show);
        }

        public override IPromise Hide()
        {
            if (state == States.Hiding) return promise;
            if (state == States.Showing) promise.Reject(new OperationCanceledException());

            promise = new Deferred();
            HideNow();

            ResolveByTimeout(promise);
            return promise;
        }

        private void HideNow()
        {
            EnableGameObject();
            state = States.Hiding;
            // Visible is cleared before the Hide trigger fires; only TryEndShowing sets it back to
            // true, once a show has completed.
            animator.SetBool(AnimatorParameterNames.Bool.Visible, false);
            animator.SetTrigger(AnimatorParameterNames.Trigger.Hide);
        }

        private void ResolveByTimeout(Deferred deferred)
        {
            Timers.Wait(
                        fallbackResolveByTimeoutSeconds)
                .Done(() => {
                    // The promise == deferred check turns a stale timer into a no-op. A finished
                    // transition sets promise to null, and a newer request stores a different
                    // Deferred, so only the timer of the current request acts.
                    if (state != States.Idle && promise == deferred && gameObject != null)
                    {
                        Collector.LogError(
                                this,
                                $"closing animation on {name} by timeout");

                        // Only the call that matches the current state does anything, so calling
                        // both ends whichever transition is running.
                        TryEndShowing();
                        TryEndHiding();
                    }
                });
        }

        public void OnAnimationEvent(AnimationEventTypes animationEventType)
        {
            switch (animationEventType)
            {
                case AnimationEventTypes.OnShown:
                    TryEndShowing();
                    break;
                case AnimationEventTypes.OnHidden:
                    TryEndHiding();
                    break;
            }
        }

        private void TryEndShowing()
        {
            if (state == States.Showing)
            {
                EnableGameObject();
                animator.SetBool(AnimatorParameterNames.Bool.Visible, true);
                state = States.Idle;
                promise.Resolve();
                promise = null;
            }
        }

        private void TryEndHiding()
        {
            if (state == States.Hiding)
            {
                DisableGameObject();
                state = States.Idle;
                promise.Resolve();
                promise = null;
            }
        }
    }
}
