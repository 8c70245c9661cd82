/*
 * Runs frame-based alpha fades on UI Graphics and CanvasGroups and reports each fade's outcome
 * through a promise. ValueAnimator keeps a list of running animations and advances each one once
 * per Update. When an animation reaches its target, it is dropped and its promise is resolved.
 * Starting a new fade on a target that already has one of the same kind rejects and replaces the
 * old one, so the latest request wins. BaseAnimation holds the shared stepping and promise logic,
 * while the subclasses only read and write alpha on their target and supply a speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Common.Promises;
using IxvoNo.RootInterfaces;

namespace IxvoNo.ValueAnimator
{
    public class ValueAnimator : MonoBehaviour, IValueAnimator
    {
        private List<IValueAnimation> animations = new List<IValueAnimation>();

        private void Update()
        {
            // Walks backwards so that RemoveAt does not shift the entries still to be visited.
            for (int i = animations.Count - 1; i >= 0; i--)
            {
                var animation = animations[i];
                animation.Play(Time.deltaTime);

                if (animation.EndReached)
                {
                    // The animation leaves the list before its promise resolves. A callback that
                    // starts a new fade on the same target therefore does not find and break this
                    // finished one.
                    animations.RemoveAt(i);
                    animation.FinalizeAnimation();
                }
            }
        }

        private IPromise AddAnimation(IValueAnimation newAnimation)
        {
            // Any running animation of the same kind on the same target is rejected and removed
            // first, so two fades never fight over one alpha value.
            for (int i = animations.Count - 1; i >= 0; i--)
            {
                var animation = animations[i];
                if (animation.IntersectsWith(newAnimation))
                {
                    animation.BreakAnimation();
                    animations.RemoveAt(i);
                }
            }

            animations.Add(newAnimation);

            // The promise resolves when the fade reaches its target and is rejected if a later
            // animation on the same target replaces it.
            return newAnimation.GetPromise();
        }

        public IPromise AnimateAlpha(Graphic imageComponent, float? fromValue, float targetValue, float transitionTime)
        {
            return AddAnimation(new AlphaAnimation(imageComponent, fromValue, targetValue, transitionTime));
        }

        public IPromise AnimateAlpha(CanvasGroup canvasGroup, float? fromValue, float targetValue, float transitionTime)
        {
            return AddAnimation(new AlphaAnimationCanvasGroup(canvasGroup, fromValue, targetValue, transitionTime));
        }
    }

    public class AlphaAnimation : BaseAnimation
    {
        private Graphic targetGraphics;

        private float targetValue;
        private float changeSpeed;

        public AlphaAnimation(Graphic graphicComponent, float? fromValue, float targetValue, float transitionTime)
        {
            targetGraphics = graphicComponent;

            this.targetValue = targetValue;

            // Without fromValue, the fade starts from whatever alpha the target already has.
            if (fromValue.HasValue)
            {
                SetCurrentValue(fromValue.Value);
            }

            // Speed is fixed once from the starting alpha: from 0 to 1 over 0.5 s gives 2 per
            // second. A zero or negative time gives infinite speed, so the first step lands on the
            // target. Equal start and target give speed 0, but EndReached is already true in that
            // case.
            changeSpeed = transitionTime > 0 ? Mathf.Abs((targetValue - GetCurrentValue()) / transitionTime) : float.PositiveInfinity;
        }

        protected override float GetCurrentValue()
        {
            // A missing or destroyed Graphic reads as 0, and writes to it are ignored.
            return targetGraphics == null ? 0 : targetGraphics.color.a;
        }

        protected override void SetCurrentValue(float value)
        {
            if (targetGraphics == null)
            {
                return;
            }

            var color = targetGraphics.color;
            color.a = value;
            targetGraphics.color = color;
        }

        protected override float GetTargetValue()
        {
            return targetValue;
        }

        protected override float GetValueChangeSpeed()
        {
            return changeSpeed;
        }

        public override bool IntersectsWith(IValueAnimation other)
        {
            // An AlphaAnimation clashes only with another AlphaAnimation; a CanvasGroup fade does
            // not count.
            return other is AlphaAnimation && IntersectsWith(other as AlphaAnimation);
        }

        private bool IntersectsWith(AlphaAnimation other)
        {
            // An animation with no target never clashes, so it is never replaced.
            return targetGraphics != null && targetGraphics.Equals(other.targetGraphics);
        }
    }

    public class AlphaAnimationCanvasGroup : BaseAnimation
    {
        private CanvasGroup canvasGroup;

        private float targetValue;
        private float changeSpeed;

        public AlphaAnimationCanvasGroup(CanvasGroup canvasGroup, float? fromValue, float targetValue, float transitionTime)
        {
            this.canvasGroup = canvasGroup;

            this.targetValue = targetValue;

            if (fromValue.HasValue)
            {
                SetCurrentValue(fromValue.Value);
            }

            changeSpeed = transitionTime > 0 ? Mathf.Abs((targetValue - GetCurrentValue()) / transitionTime) : float.PositiveInfinity;
        }

        protected override float GetCurrentValue()
        {
            return canvasGroup == null ? 0 : canvasGroup.alpha;
        }

        protected override void SetCurrentValue(float value)
        {
            if (canvasGroup == null)
            {
                return;
            }

            canvasGroup.alpha = value;
        }

        protected override float GetTargetValue()
        {
            return targetValue;
        }

        protected override float GetValueChangeSpeed()
        {
            return changeSpeed;
        }

        public override bool IntersectsWith(IValueAnimation other)
        {
            return other is AlphaAnimationCanvasGroup && IntersectsWith(other as AlphaAnimationCanvasGroup);
        }

        private bool IntersectsWith(AlphaAnimationCanvasGroup other)
        {
            return canvasGroup != null && canvasGroup.Equals(other.canvasGroup);
        }
    }

    public abstract class BaseAnimation : IValueAnimation
    {
        private Deferred animationResult;

        protected BaseAnimation()
        {
            animationResult = new Deferred();
        }

        public void Play(float deltaTime)
        {
            var current = GetCurrentValue();
            var targetValue = GetTargetValue();
            var delta = Time.deltaTime * GetValueChangeSpeed();

            // MoveTowards moves by at most speed times frame time and never overshoots the target.
            var newValue = Mathf.MoveTowards(current, targetValue, delta);

            SetCurrentValue(newValue);
        }

        public bool EndReached
        {
            get
            {
                // Compares with Unity's float tolerance rather than exact equality.
                return Mathf.Approximately(GetTargetValue(), GetCurrentValue());
            }
        }

        public void FinalizeAnimation()
        {
            // Snaps to the exact target before resolving, so listeners see the final value.
            SetCurrentValue(GetTargetValue());

            // Exceptions from promise listeners are logged instead of thrown, so one failing
            // callback does not stop the Update loop from handling the remaining animations.
            try
            {
                animationResult.Resolve();
            }
            catch (Exception ex)
            {
                Common.LogHelper.Collector.LogException(ex);
            }
        }

        public void BreakAnimation()
        {
            try
            {
                // Rejects without touching the value, so alpha stays wherever the replaced fade
                // had reached.
                animationResult.Reject();
            }
            catch (Exception ex)
            {
                Common.LogHelper.Collector.LogException(ex);
            }
        }

        public IPromise GetPromise()
        {
            return animationResult;
        }

        protected abstract float GetCurrentValue();

        protected abstract void SetCurrentValue(float value);

        protected abstract float GetTargetValue();

        protected abstract float GetValueChangeSpeed();
        public abstract bool IntersectsWith(IValueAnimation other);
    }
}
