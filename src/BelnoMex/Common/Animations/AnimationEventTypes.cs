/*
 * Event codes an animator state can send to IAnimationListener components: shown or hidden.
 */
namespace BelnoMex.Common.Animations
{
	public enum AnimationEventTypes : int
	{
		OnShown = 0,
		OnHidden = 1
	}
}
