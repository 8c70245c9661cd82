/*
 * Shows a custom cursor, centred on the pointer, while the pointer is over this element, and
 * restores the default cursor when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoNo.uGUIForms
{
	public class MouseCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Texture2D CustomMouseCursor;
		private bool pointerIsInArea = false;
		/// <summary>
		/// This flag is static, so a press on any instance blocks cursor changes on every instance
		/// until release. The release call then brings the cursor up to date.
		/// </summary>
		private static bool pointerIsPressed = false;

		public void OnPointerEnter(PointerEventData eventData)
        {
			pointerIsInArea = true;
			SetCursor();
		}

        public void OnPointerExit(PointerEventData eventData)
        {
			pointerIsInArea = false;
			SetCursor();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			pointerIsPressed = false;
			SetCursor();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			pointerIsPressed = true;
			SetCursor();
		}

		private void SetCursor()
        {
            if (CustomMouseCursor && !pointerIsPressed)
                if (pointerIsInArea)
                    Cursor.SetCursor(CustomMouseCursor, new Vector2(CustomMouseCursor.width >> 1, CustomMouseCursor.height >> 1), CursorMode.Auto);
                else
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
