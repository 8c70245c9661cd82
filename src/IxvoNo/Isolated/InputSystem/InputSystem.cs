/*
 * Relays pointer events from document UI to anyone subscribed to OnPointerEvent. The event starts
 * with an empty handler, so Invoke does not hit a null delegate when nobody has subscribed.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.Isolated.InputSystem
{
    [ResourcesPath("Common/InputSystem")]
    public class InputSystem : MonoBehaviour, IInputSystem, Destroyable
    {
        public bool IsAlive
        {
            get
            {
                return this;
            }
        }

        public void HandleDocumentEvent(PointerEventTypes eventType, PointerEventData eventData)
        {
            OnPointerEvent.Invoke(eventType, eventData);
        }

        public event Action<PointerEventTypes, PointerEventData> OnPointerEvent = (PointerEventTypes x, PointerEventData y) => { };
    }
}
