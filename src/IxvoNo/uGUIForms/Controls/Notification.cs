/*
 * Queues messages and shows them one at a time: the panel fades and slides in, holds, then slides
 * out. Each Show clones the idle text object, appends the clone and writes the message into it,
 * because the base class's main label is the last queued clone. A coroutine started in Start takes
 * the first clone and waits for an external lock so that notifications sharing the lock never
 * overlap. It then animates, destroys the clone and releases the lock. Initialize must supply both
 * lock delegates before the first message is queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.Data;
using IxvoNo.Network;
using TMPro;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public abstract class Notification : Base {
        //=== CSVARS & ACCESSORS ==================================
        public TMP_Text text;
        /// <summary>
        /// Objects enabled only while a notification is on screen.
        /// </summary>
        public GameObject[] disableListWhenIdle;
        protected RectTransform rectTransform;
        protected CanvasGroup canvasGroup;

        private List<TMP_Text> notificationsQueue = new List<TMP_Text>();
        Func<bool> tryGetLock;
        Action releaseLock;

        Vector2 hiddenPosition = Vector2.zero;
        Vector2 shownPosition = new Vector2(0, Defaults.RoundButtonOffset);

        /// <summary>
        /// Points at the newest queued clone, so SetLabel after QueueText writes to that clone;
        /// null when the queue is empty.
        /// </summary>
        protected override TMP_Text MainTextLabel => notificationsQueue.Count > 0
                                                         ? notificationsQueue[notificationsQueue.Count - 1]
                                                         : null;

        //=== METHODS ==================================
        public void Initialize(Func<bool> tryGetLock, Action releaseLock) {
            this.tryGetLock = tryGetLock;
            this.releaseLock = releaseLock;
        }

        void Awake() {
            rectTransform = GetComponent<RectTransform>();
            // Added at runtime so the coroutine can fade the panel through its alpha.
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
            // The template text stays inactive; only its clones are ever shown.
            text.gameObject.SetActive(false);
        }

        void Start() {
            StartCoroutine(NotificationsHandler());
        }

        public void Show(ServerError message) {
            QueueText();
            SetLabel(message.ToTextString());
        }

        public void Show(LocalizationKey message,
                         params object[] args) {
            QueueText();
            SetLabel(message, args);
        }

        public void Show(string message,
                         params object[] args) {
            QueueText();
            SetLabel(message, args);
        }
        void QueueText() {
            // a copy of the idle text for this notification: the handler shows the queue's first, then destroys it
            var queued = Instantiate(text, text.transform.parent, false);
            queued.gameObject.SetActive(false);
            notificationsQueue.Add(queued);
        }
        //=== COROUTINES ==============================
        IEnumerator NotificationsHandler() {
            rectTransform.anchoredPosition = hiddenPosition;
            canvasGroup.alpha = 0;
            SetContentEnabled(false);

            while (true) {
                // While idle, polls the queue every half second rather than every frame.
                while (notificationsQueue.Count == 0) {
                    yield return new WaitForSeconds(0.5f);
                }

                // Retries the lock once per frame until the owner grants it.
                while (!tryGetLock()) {
                    yield return null;
                }

                //Show
                SetContentEnabled(true);
                notificationsQueue[0].gameObject.SetActive(true);
                float startTime = Time.time;

                while (true) {
                    // Normalized progress: if ShowHideAnimationTime were 0.5, then 0.25 seconds in
                    // gives 0.5, meaning half alpha and a position halfway between hidden and
                    // shown.
                    float key = Mathf.Clamp01((Time.time - startTime) / Defaults.ShowHideAnimationTime);
                    canvasGroup.alpha = key;
                    rectTransform.anchoredPosition = Vector2.Lerp(hiddenPosition, shownPosition, key);

                    if (key >= 1) {
                        break;
                    }

                    yield return null;
                }

                //Eat it
                yield return new WaitForSeconds(Defaults.NotificationShowTime);

                //Hide
                startTime = Time.time;

                // The hide pass only moves the panel; alpha stays at 1 until the slide ends.
                while (true) {
                    float key = Mathf.Clamp01((Time.time - startTime) / Defaults.ShowHideAnimationTime);
                    rectTransform.anchoredPosition = Vector2.Lerp(shownPosition, hiddenPosition, key);

                    if (key >= 1) {
                        break;
                    }

                    yield return null;
                }

                canvasGroup.alpha = 0;
                SetContentEnabled(false);
                // Removing index 0 after destroying its object moves the next message to the
                // front.
                Destroy(notificationsQueue[0].gameObject);
                notificationsQueue.RemoveAt(0);

                releaseLock();
            }
        }
        void SetContentEnabled(bool contentEnabled) {
            for (int i = 0; i < disableListWhenIdle.Length; i++) {
                disableListWhenIdle[i].SetActive(contentEnabled);
            }
        }
    }
}
