/*
 * Contract for components that receive AnimationEventTypes values from AnimationStateListener on
 * the same GameObject.
 */
using IxvoNo.DTS;

namespace BelnoMex.Common.Animations
{
	public interface IAnimationListener
	{
		void OnAnimationEvent(AnimationEventTypes animationEventType);
	}
}
