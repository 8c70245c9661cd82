/*
 * Base for components that show or hide their game object and return a promise for the transition.
 * Subclasses call EnableGameObject before animating. DisableGameObject deactivates the object
 * afterwards only when the serialized flag is set.
 */
using IxvoNo.Common.Promises;
using AnimationEventListener = BelnoMex.Common.Animations.IAnimationListener;
using AnimationEventTypes = BelnoMex.Common.Animations.AnimationEventTypes;
using UnityEngine;

namespace BelnoMex.UI.Animation
{
    public abstract class ShowHideAnimator : MonoBehaviour
    {
        [SerializeField] private bool disableHiddenObject;

        public abstract IPromise Show();
        public abstract IPromise Hide();

        protected void DisableGameObject()
        {
            if (!disableHiddenObject) return;

            if (gameObject != null) gameObject.SetActive(false);
        }

        protected void EnableGameObject()
        {
            if (gameObject != null) gameObject.SetActive(true);
        }
    }
}
