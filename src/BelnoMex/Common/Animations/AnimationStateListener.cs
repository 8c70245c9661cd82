/*
 * When an animator state is entered or exited, calls OnAnimationEvent on every IAnimationListener
 * component found on the animator's GameObject. It passes the one configured event value. Separate
 * serialized flags switch on sending at enter and at exit, and both send the same event.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelnoMex.Common.Animations
{
	public class AnimationStateListener : StateMachineBehaviour
	{
		[SerializeField]
		private bool generateEventOnStateEnter = false;
		[SerializeField]
		private bool generateEventOnStateExit = false;
		[SerializeField]
		private AnimationEventTypes animationEventToGenerate = AnimationEventTypes.OnShown;

		/// <summary>
		/// One buffer is reused for GetComponents so no list is allocated per transition. It is
		/// cleared after dispatch so it keeps no component references between transitions.
		/// </summary>
		private List<IAnimationListener> myListenersCache = new List<IAnimationListener>();

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			if (generateEventOnStateEnter)
			{
				animator.GetComponents(myListenersCache);
				foreach (var animationListener in myListenersCache)
					animationListener.OnAnimationEvent(animationEventToGenerate);
				myListenersCache.Clear();
			}
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
			if (generateEventOnStateExit)
			{
				animator.GetComponents(myListenersCache);
				foreach (var animationListener in myListenersCache)
					animationListener.OnAnimationEvent(animationEventToGenerate);
				myListenersCache.Clear();
			}
		}
	}
}
