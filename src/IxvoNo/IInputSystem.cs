/*
 * Input contract that takes document pointer events through HandleDocumentEvent and publishes
 * pointer events through OnPointerEvent.
 */
using IxvoNo.Data.Enums;
using System;
using UnityEngine.EventSystems;

namespace IxvoNo
{
	public interface IInputSystem : Destroyable
	{
		event Action<PointerEventTypes, PointerEventData> OnPointerEvent;

		void HandleDocumentEvent(PointerEventTypes eventType, PointerEventData eventData);
	}
}
