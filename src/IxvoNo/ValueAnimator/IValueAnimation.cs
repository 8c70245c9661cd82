/*
 * One value animation. Play steps it by a time delta, and it can be finalized or broken. It can
 * test overlap with another animation and exposes a completion promise.
 */
using IxvoNo.Common.Promises;

namespace IxvoNo.ValueAnimator
{
	public interface IValueAnimation
	{
		void Play(float deltaTime);

		bool EndReached { get; }

		void FinalizeAnimation();

		void BreakAnimation();

		bool IntersectsWith(IValueAnimation other);

		IPromise GetPromise();
	}
}
