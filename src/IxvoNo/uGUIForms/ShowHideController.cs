/*
 * Fades a form in and out through its CanvasGroup while switching clicks on or off at once. Show,
 * ShowButNoInteraction and Hide first set the shown and interactable flags, push them to the
 * group, then call FadeTo. FadeTo either sets alpha directly or starts the Fade coroutine, keeping
 * the caller's callback in pendingOnComplete. Every path that ends, replaces or cuts off a fade (a
 * new FadeTo, the coroutine's end, OnDisable) calls CompletePending, so each callback is invoked
 * once.
 */
using System;
using System.Collections;
using IxvoNo.Data;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// Shows and hides a form by fading its CanvasGroup. A hidden form stays active (its Update keeps running),
    /// it is only transparent and lets clicks through.
    /// </summary>
    [AddComponentMenu("")]
    public class ShowHideController : MonoBehaviour
    {
        private CanvasGroup canvasGroup;
        private Coroutine fadeCoroutine;
        private Action pendingOnComplete;
        private bool isShown;
        private bool isInteractable;

        public bool IsShown => isShown;

        public bool IsInteractable => isInteractable;

        /// <summary>
        /// Gets the group lazily and adds one if the object has none, so a form works without a
        /// CanvasGroup set up beforehand.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return canvasGroup;
            }
        }

        private void Awake()
        {
            //A form starts as its prefab left it: visible, and interactable unless its group says otherwise
            isShown = CanvasGroup.alpha > 0f;
            isInteractable = isShown && CanvasGroup.interactable;
        }

        public void Show(Action onComplete = null)
        {
            isShown = true;
            isInteractable = true;
            // Interaction changes before the fade starts, so a hiding form stops taking clicks at
            // once and a showing form takes them while still fading in.
            ApplyInteraction();
            FadeTo(1f, false, onComplete);
        }

        public void ShowButNoInteraction(Action onComplete = null)
        {
            isShown = true;
            isInteractable = false;
            ApplyInteraction();
            FadeTo(1f, false, onComplete);
        }

        public void Hide(Action onComplete = null, bool instant = false)
        {
            isShown = false;
            isInteractable = false;
            ApplyInteraction();
            FadeTo(0f, instant, onComplete);
        }

        public void SetInteractable(bool interactable)
        {
            // A hidden form cannot be made interactable: after Hide, SetInteractable(true) still
            // leaves it false.
            isInteractable = interactable && isShown;
            ApplyInteraction();
        }

        private void ApplyInteraction()
        {
            CanvasGroup.interactable = isInteractable;
            CanvasGroup.blocksRaycasts = isInteractable;
        }

        private void FadeTo(float targetAlpha, bool instant, Action onComplete)
        {
            //A fade that is cut short still reports its end, so nobody waits for it forever
            StopFade();
            CompletePending();

            // The time scales with the distance left, so a fade from alpha 0.25 to 1 takes three
            // quarters of the full animation time.
            float duration = Defaults.ShowHideAnimationTime * Mathf.Abs(targetAlpha - CanvasGroup.alpha);
            // StartCoroutine cannot run on an inactive or disabled object, so such a form jumps
            // straight to the target.
            if (instant || duration <= 0f || !isActiveAndEnabled)
            {
                CanvasGroup.alpha = targetAlpha;
                onComplete?.Invoke();
                return;
            }

            pendingOnComplete = onComplete;
            fadeCoroutine = StartCoroutine(Fade(targetAlpha, duration));
        }

        private IEnumerator Fade(float targetAlpha, float duration)
        {
            var startTime = Time.time;
            var startAlpha = CanvasGroup.alpha;

            while (Time.time - startTime < duration)
            {
                // The fraction is the time elapsed over the duration: halfway through a fade from
                // 0 to 1, alpha is 0.5.
                CanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, (Time.time - startTime) / duration);
                yield return null;
            }

            // The last frame of the loop stops short of the target, so alpha is set exactly here.
            CanvasGroup.alpha = targetAlpha;
            // Cleared before the callback runs, so a callback that starts a new fade does not stop
            // a coroutine that has already finished.
            fadeCoroutine = null;
            CompletePending();
        }

        private void StopFade()
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
                fadeCoroutine = null;
            }
        }

        private void CompletePending()
        {
            // Taken and cleared before it is invoked, so a callback that calls Show or Hide does
            // not run itself again through FadeTo.
            var onComplete = pendingOnComplete;
            pendingOnComplete = null;
            onComplete?.Invoke();
        }

        private void OnDisable()
        {
            //Coroutines stop with the object, so the fade ends where it was heading
            if (fadeCoroutine != null)
            {
                fadeCoroutine = null;
                CanvasGroup.alpha = isShown ? 1f : 0f;
                CompletePending();
            }
        }
    }
}
