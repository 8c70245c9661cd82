/*
 * Runs a slide tutorial whose scrollbar eases toward a goal slide. Three ButtonDraggable zones set
 * the goal: a click on the left, middle or right zone shifts it by -1, 0 or +1, and a mostly
 * horizontal drag shifts it once per press. Each frame, Update moves the scrollbar toward the goal
 * and re-localizes the slide name and next-button text when the rounded slide changes. Initialize
 * sets slidesCount, which Update depends on. A locally cached flag records whether the tutorial
 * was seen.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Core;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Overrides;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IxvoNo.Root;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/Tutorial_Expand")]
    public class Tutorial : Base
    {
        public LocalizationKeyKeeper[] SlideNames;
        public LocalizationKeyKeeper[] ButtonTexts;
        public TMP_Text SlideName;
        public TMP_Text ButtonNextText;
        public Button ButtonNext;
        public Scrollbar SlidesScrollbar;
        public ButtonDraggable buttonLeft;
        public ButtonDraggable buttonMiddle;
        public ButtonDraggable buttonRight;
        public TextToLocalize[] TextsToLocalize;

        /// <summary>
        /// This is 1-based and always clamped to the range 1 to slidesCount.
        /// </summary>
        private int goalSlideNumber = 1;

        public override UILayers myUILayer { get { return UILayers.PopupWindows; } }

        public IPromise Initialize(Action onNextButtonClicked)
        {
            // Taking the shorter array keeps both indexes used in Update in range. With 5 names
            // and 4 button texts, there are 4 slides.
            slidesCount = Mathf.Min(SlideNames.Length, ButtonTexts.Length);

            // once: the form stays up until the document opens, and a second click opened a second one
            ButtonNext.onClick.AddListener(() => { ButtonNext.interactable = false; onNextButtonClicked(); });

            // Each zone passes its own click shift, so a click moves one slide back, stays put, or
            // moves one slide forward.
            buttonLeft.onEvent =
                (eventType, eventData) => HandleEvent(eventType, eventData, -1);
            buttonMiddle.onEvent =
                (eventType, eventData) => HandleEvent(eventType, eventData, 0);
            buttonRight.onEvent =
                (eventType, eventData) => HandleEvent(eventType, eventData, 1);

            // The array may be unset, in which case no fixed texts are localized.
            if (TextsToLocalize != null)
            {
                for (int i = 0; i < TextsToLocalize.Length; i++)
                {
                    Localize(TextsToLocalize[i].TextControl, TextsToLocalize[i].LocalizationKey);
                }
            }

            return new Deferred().Resolve();
        }

        [Serializable]
        public class TextToLocalize
        {
            public TMP_Text TextControl;
            public LocalizationKeyKeeper LocalizationKey;
        }

        [Serializable]
        public class Cache
        {
            public bool tutorialAlreadySeen;
        }

        private int slidesCount;
        private int lastSlideTextApplied;
        /// <summary>
        /// This limits a drag to one slide step per press. The flag resets when the pointer goes
        /// up.
        /// </summary>
        private bool dragHandled;

        private void HandleEvent(PointerEventTypes eventType, PointerEventData eventData, int shiftOnClick)
        {
            switch (eventType)
            {
                case PointerEventTypes.Drag:
                    if(!dragHandled)
                    {
                        Vector2 delta = eventData.delta;

                        // Only a frame where horizontal movement dominates counts. Dragging right
                        // moves back a slide, so a goal of 3 becomes 2, and dragging left moves
                        // forward.
                        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                        {
                            goalSlideNumber = Mathf.Clamp(goalSlideNumber + (delta.x > 0 ? -1 : 1), 1, slidesCount);
                            dragHandled = true;
                        }
                    }
                    break;
                case PointerEventTypes.Up:
                    dragHandled = false;
                    break;
                case PointerEventTypes.Click:
                    // A click past the first or last slide is clamped, so it leaves the goal
                    // unchanged.
                    goalSlideNumber = Mathf.Clamp(goalSlideNumber + shiftOnClick, 1, slidesCount);
                    break;
            }
        }

        private void Update()
        {
            // Scrollbar values 0 to 1 map to slides 1 to slidesCount. With 5 slides, a value of
            // 0.5 gives slide 3.
            float estimatedSlideNumber =
                Mathf.Clamp(1f + (slidesCount - 1) * SlidesScrollbar.value, 1f, slidesCount);

            // The animation moves at most 2 slides per second, so a frame of 0.016 s advances
            // 0.032 slides.
            estimatedSlideNumber = Mathf.MoveTowards(
                estimatedSlideNumber,
                goalSlideNumber,
                Time.deltaTime * 2f);

            SlidesScrollbar.value = (estimatedSlideNumber - 1f) / (slidesCount - 1);

            // The text switches once the animation passes the midpoint between slides, so 2.6
            // already shows slide 3.
            int currentSlide = Mathf.RoundToInt(estimatedSlideNumber);

            // lastSlideTextApplied starts at 0, which never matches a slide, so the first Update
            // always applies the texts.
            if (currentSlide != lastSlideTextApplied)
            {
                Localize(SlideName, SlideNames[currentSlide - 1]);
                Localize(ButtonNextText, ButtonTexts[currentSlide - 1]);

                lastSlideTextApplied = currentSlide;
            }
        }

        public static bool GetAlreadySeenFlag()
        {
            // This returns false when nothing is cached.
            return Root.Root.LocalCache.Typed.TryLoad(out Cache cache) && cache.tutorialAlreadySeen;
        }

        public static void SetAlreadySeenFlag(bool alreadySeen)
        {
            // This overwrites the whole cached entry with a new one.
            Root.Root.LocalCache.Typed.Save(new Cache { tutorialAlreadySeen = alreadySeen });
        }
    }
}
