/*
 * Unity slider that also raises onValueChangedFinally with the current value on pointer release,
 * so listeners can react once per drag.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BelnoMex.UI.Extensions
{
    public class Slider : UnityEngine.UI.Slider
    {
        public OnValueChangedEvent onValueChangedFinally = new();

        public override void OnPointerUp(
            PointerEventData eventData)
        {
            base.OnPointerUp(
                eventData);

            onValueChangedFinally.Invoke(
                value);
        }

        public class OnValueChangedEvent : UnityEvent<float>
        {
        }
    }
}
