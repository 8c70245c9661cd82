/*
 * Moves a float toward a goal at a fixed speed each frame and reports every step through
 * OnValueChanged. AnimateTo sets the goal, enables the component so Update runs, and returns a
 * promise that is resolved when the goal is reached. If a new goal replaces a pending one, the
 * pending promise is rejected. Init must run first to set the start value, the speed and whether
 * scaled time is used.
 */
using IxvoNo.Common.Promises;
using System;
using UnityEngine;

namespace BelnoMex.Common.Animations
{
	public class ValueAnimator : MonoBehaviour
	{
		private float currentValue;
		private float goalValue;
		private float animationSpeed;
		private bool timeScaleDependent;

		public event Action<float> OnValueChanged = x => { };
		public event Action<float> OnValueAnimationCompleted = x => { };

		public void Init(float startValue, float animationSpeed, bool timeScaleDependent)
		{
			currentValue = startValue;
			goalValue = startValue;
			this.animationSpeed = animationSpeed;
			this.timeScaleDependent = timeScaleDependent;
			AnimateTo(startValue);
		}

		private void Update()
		{
			// Speed is per second of frame time: speed 2 with a 0.016 s frame moves the value
			// 0.032 toward the goal.
			var stepValue = animationSpeed * (timeScaleDependent ? Time.deltaTime : Time.unscaledDeltaTime);
			currentValue = Mathf.MoveTowards(currentValue, goalValue, stepValue);
			OnValueChanged(currentValue);
			if (Mathf.Approximately(currentValue, goalValue))
			{
				enabled = false;
				// The awaiter is taken and cleared before the callbacks run. A completion handler
				// that calls AnimateTo then starts a fresh promise instead of rejecting the one
				// being resolved here.
				var awaiter = currentAnimationAwaiter;
				currentAnimationAwaiter = null;
				OnValueAnimationCompleted(currentValue);
				awaiter?.Resolve();
			}
		}

		Deferred currentAnimationAwaiter = null;

		public IPromise AnimateTo(float newValue)
		{
			if (currentAnimationAwaiter != null)
			{
				currentAnimationAwaiter.Reject(new OperationCanceledException("another animation started before current one completed"));
				currentAnimationAwaiter = null;
			}
			currentAnimationAwaiter = new Deferred();
			enabled = true;
			goalValue = newValue;
			return currentAnimationAwaiter;
		}
	}
}
