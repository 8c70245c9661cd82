/*
 * Fades a CanvasGroup between alpha 0 and 1 with a ValueAnimator added in Awake, starting fully
 * transparent. Show and Hide both activate the object and block input for the whole fade. The
 * completion handler then decides by the final alpha. Near 1, it restores interaction and
 * raycasts. Below 0.01, it removes them and may deactivate the object.
 */
using IxvoNo.Common.Promises;
using BelnoMex.Common.Animations;
using UnityEngine;

namespace BelnoMex.UI.Animation
{
    public class ShowHideByAlpha : ShowHideAnimator
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float animationSpeed = 2;

        private ValueAnimator alphaAnimator;

        private void Awake()
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            alphaAnimator = gameObject.AddComponent<ValueAnimator>();
            alphaAnimator.OnValueChanged += AlphaAnimatorValueChanged;
            alphaAnimator.OnValueAnimationCompleted += AlphaAnimatorAnimationCompleted;
            alphaAnimator.Init(0, animationSpeed, false);

            // Applies the start value at once, so the group is already invisible before any
            // animation frame runs.
            AlphaAnimatorValueChanged(0);
        }

        private void AlphaAnimatorAnimationCompleted(float alphaValue)
        {
            // Any final alpha below 0.01 counts as hidden; every other final value, e.g. 1 after
            // Show, counts as shown.
            if (alphaValue < 0.01f)
            {
                DisableGameObject();

                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            else
            {
                EnableGameObject();

                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
        }

        private void AlphaAnimatorValueChanged(float alphaValue)
        {
            canvasGroup.alpha = alphaValue;
        }

        public override IPromise Hide()
        {
            EnableGameObject();

            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            return alphaAnimator.AnimateTo(0);
        }

        public override IPromise Show()
        {
            EnableGameObject();

            // Input stays off while fading in and is enabled only by the completion handler once
            // the fade ends.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            return alphaAnimator.AnimateTo(1);
        }
    }
}
