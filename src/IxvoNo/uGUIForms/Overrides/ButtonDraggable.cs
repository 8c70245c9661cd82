/*
 * Turns a uGUI button's pointer callbacks into a single stream of event types delivered through
 * the public onEvent delegate, adding Click, DoubleClick and LongTap events. Every Unity handler
 * funnels into OnEvent, which updates the shared press state (start position, last event data,
 * long-tap and double-click deadlines) before forwarding the event. Update polls that state so
 * that a long tap fires once its deadline passes while the pointer stays within the drag
 * threshold. Update can also move the button to follow an external screen position. Start must run
 * before Update or a drag moves the button, because Start caches the RectTransform and the parent
 * Canvas.
 */
using System;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
    public class ButtonDraggable : Button, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>
        /// This receives every forwarded event plus the synthesized ones. It is invoked without a
        /// null check, so it must be assigned before any input arrives.
        /// </summary>
        public Action<PointerEventTypes, PointerEventData> onEvent;
        /// <summary>
        /// When true, a drag moves the button, release snaps it back to startPosition, and position
        /// tracking pauses while a press is held.
        /// </summary>
        public bool ButtonIsDraggable;

        /// <summary>
        /// This privately hides the base onClick, so code that holds this type reacts to Click
        /// through onEvent instead.
        /// </summary>
        new private ButtonClickedEvent onClick { get; set; }

        /// <summary>
        /// Any drag sets this and the next Down clears it. Once set, no long tap can fire for the
        /// rest of that press, even if the pointer comes back to where it started.
        /// </summary>
        bool interruptedLongTap = false;
        Vector2 startPosition;
        RectTransform rectTransform;
        Canvas canvas;
        Func<Vector2> positionResolver;

        /// <summary>
        /// This deadline is set on Down and cleared when a long tap fires, on Up, or on disable. If
        /// it is still set at Up, no long tap happened, which is what allows a Click.
        /// </summary>
        DateTime? timeToHandleLongTap;
        /// <summary>
        /// This is not cleared on Up, so the next Down compares against it to detect a double
        /// click.
        /// </summary>
        DateTime? timeToHandleDoubleClick;
        Vector2? clickStartPosition;
        PointerEventData clickLastKnownData;
        float minDragOffsetSqr;

        public void OnBeginDrag(PointerEventData eventData)
        {
            OnEvent(PointerEventTypes.BeginDrag, eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            OnEvent(PointerEventTypes.Drag, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            OnEvent(PointerEventTypes.EndDrag, eventData);
        }

        public void OnScroll(PointerEventData eventData)
        {
            OnEvent(PointerEventTypes.Scroll, eventData);
        }
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            OnEvent(PointerEventTypes.Down, eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            OnEvent(PointerEventTypes.Up, eventData);
        }

        /// <summary>
        /// Click has no case in OnEvent's switch, so an imitated click is only forwarded and leaves
        /// the press state unchanged.
        /// </summary>
        public void ImitateClick(PointerEventData eventData)
        {
            OnEvent(PointerEventTypes.Click, eventData);
        }

        [ObsoleteAttribute("use down->up sequence instead", true)]
        public new void OnPointerClick(PointerEventData eventData)
        {
        }

        public override void OnMove(AxisEventData eventData)
        {
            base.OnMove(eventData);

            Debug.Log(eventData);
        }

        public void TrackScreenPosition(Func<Vector2> positionResolver)
        {
            this.positionResolver = positionResolver;
        }

        /// <summary>
        /// Non-hidden states switch the visuals instantly. Deactivated hides the GameObject, which
        /// runs OnDisable and clears any press in progress.
        /// </summary>
        public void SetState(WidgetState state)
        {
            switch (state)
            {
                case WidgetState.Normal:
                    gameObject.SetActive(true);
                    DoStateTransition(Selectable.SelectionState.Normal, true);
                    break;
                case WidgetState.Pressed:
                    gameObject.SetActive(true);
                    DoStateTransition(Selectable.SelectionState.Pressed, true);
                    break;
                case WidgetState.Disabled:
                    gameObject.SetActive(true);
                    DoStateTransition(Selectable.SelectionState.Disabled, true);
                    break;
                case WidgetState.Deactivated:
                    gameObject.SetActive(false);
                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The threshold scales with screen area, so the allowed distance is MinDragOffset *
            // sqrt(width * height). With 0.01 on 1920x1080, that is 14.4 px, or 207.36 squared,
            // which is compared with squared pixel distances.
            minDragOffsetSqr =
                Defaults.MinDragOffset * Defaults.MinDragOffset *
                Screen.width * Screen.height;
        }

        protected override void Start()
        {
            base.Start();

            rectTransform = GetComponent<RectTransform>();
            // This is captured once, and a draggable button returns here on every release.
            startPosition = rectTransform.anchoredPosition;
            canvas = transform.GetComponentInParent<Canvas>();
        }

        void Update()
        {
            // The long tap fires only while the last known position is within the threshold of the
            // press start. Clearing the deadline keeps it to one long tap per press. It goes
            // straight to onEvent, so OnEvent's switch never sees it.
            if(!interruptedLongTap &&
                timeToHandleLongTap.HasValue && clickStartPosition.HasValue && clickLastKnownData != null &&
                timeToHandleLongTap.Value < DateTime.UtcNow)
            {
                if((clickStartPosition.Value - clickLastKnownData.position).sqrMagnitude < minDragOffsetSqr)
                {
                    onEvent(PointerEventTypes.LongTap, clickLastKnownData);
                    timeToHandleLongTap = null;
                }
            }

            if (positionResolver != null)
            {
                // The resolver yields screen pixels, and dividing by the canvas scale factor
                // converts them to canvas units. While a draggable button is pressed, the drag
                // owns its position instead.
                if(!ButtonIsDraggable || !clickStartPosition.HasValue)
                    rectTransform.anchoredPosition =
                        positionResolver() / canvas.scaleFactor;
            }
        }

        void OnEvent(PointerEventTypes eType, PointerEventData eData)
        {
            switch (eType)
            {
                case PointerEventTypes.Down:
                    interruptedLongTap = false;

                    // A Down from a different pointer while an earlier press is still held does
                    // not count as a double click.
                    bool isNewClick = clickLastKnownData != null && eData.pointerId != clickLastKnownData.pointerId;

                    clickStartPosition = eData.position;
                    clickLastKnownData = eData;
                    
                    // The DoubleClick is sent before this Down itself is forwarded. With
                    // MaxDoubleClickTime at 0.3 s, a down at 0 s and another at 0.2 s give a
                    // DoubleClick. The deadline restarts on each Down, so three fast taps give
                    // two.
                    if (!isNewClick && timeToHandleDoubleClick.HasValue && DateTime.UtcNow < timeToHandleDoubleClick.Value)
                    {
                        onEvent(PointerEventTypes.DoubleClick, eData);
                    }

                    timeToHandleLongTap = DateTime.UtcNow.AddSeconds(Defaults.LongTapTimeout);
                    timeToHandleDoubleClick = DateTime.UtcNow.AddSeconds(Defaults.MaxDoubleClickTime);
                    break;
                case PointerEventTypes.Up:
                    // A click needs a pending long-tap deadline and a release within the threshold
                    // of the press start. Dragging alone does not cancel it. The click carries the
                    // last Down or Drag data and is sent before the Up.
                    if (timeToHandleLongTap.HasValue && clickStartPosition.HasValue)
                    {
                        if((clickStartPosition.Value - eData.position).sqrMagnitude < minDragOffsetSqr)
                        {
                            onEvent(PointerEventTypes.Click, clickLastKnownData);
                        }
                    }

                    clickStartPosition = null;
                    clickLastKnownData = null;
                    timeToHandleLongTap = null;

                    if (ButtonIsDraggable)
                    {
                        rectTransform.anchoredPosition = startPosition;
                    }
                    break;
                case PointerEventTypes.Drag:
                    // Dragging blocks the long tap, and the pointer delta is converted from screen
                    // pixels to canvas units before the button moves.
                    interruptedLongTap = true;
                    
                    if (ButtonIsDraggable)
                    {
                        rectTransform.anchoredPosition += eData.delta / canvas.scaleFactor;
                    }
                    clickLastKnownData = eData;
                    break;
            }

            // Every event, including BeginDrag, EndDrag and Scroll, is forwarded after any event
            // synthesized from it.
            onEvent(eType, eData);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // This keeps a press cut short by deactivation from later firing LongTap or Click. The
            // double-click deadline is kept.
            clickStartPosition = null;
            clickLastKnownData = null;
            timeToHandleLongTap = null;
        }
    }
}
