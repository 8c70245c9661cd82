/*
 * Tracks a button's drag lifecycle and mirrors it into the root's InDragNow flag. BeginDrag turns
 * dragging on; EndDrag and Drop both turn it off, and the root's drop command fires only on the
 * real transition out of dragging. While dragging, a Canvas with overrideSorting is added to the
 * button's object, and it is destroyed when the drag ends.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.Scenario;
using UnityEngine;
using IxvoNo.Data.Enums;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class Draggable : BaseInfoExtension
    {
        [SerializeField]
        private IxvoNo.uGUIForms.Overrides.ButtonDraggable buttonDraggable;
        private Canvas individualCanvasWhileDragging;

        protected override void Awake()
        {
            base.Awake();
            buttonDraggable.onEvent += OnButtonEvent;
        }

        private void OnButtonEvent(PointerEventTypes eType, PointerEventData eData)
        {
            switch (eType)
            {
                case PointerEventTypes.EndDrag:
                case PointerEventTypes.Drop:
                    RefreshInDragState(false);
                    break;
                case PointerEventTypes.BeginDrag:
                    RefreshInDragState(true);
                    break;
            }
        }

        private void RefreshInDragState(bool inDragNow)
        {
            // Checking the previous flag means that when both EndDrag and Drop arrive, only the
            // first raises the drop command. The second call sees dragging already off.
            if(!inDragNow && InfoRoot.InDragNow.Value)
                InfoRoot.ProcessDropCommand();
            
            InfoRoot.SetInDragNow(inDragNow);

            buttonDraggable.ButtonIsDraggable = inDragNow;
            // The canvas is created only when none exists, so a repeated BeginDrag keeps the
            // existing one.
            if (individualCanvasWhileDragging == null)
            {
                if (inDragNow)
                {
                    individualCanvasWhileDragging = buttonDraggable.gameObject.AddComponent<Canvas>();
                    var parentCanvas = buttonDraggable.GetComponentInParent<Canvas>();
                    // The sort order is one above that of the canvas GetComponentInParent returns
                    // from the button's object.
                    individualCanvasWhileDragging.sortingOrder = parentCanvas.sortingOrder + 1;
                    individualCanvasWhileDragging.overrideSorting = true;
                }
            }

            if (individualCanvasWhileDragging != null &&
                !inDragNow)
            {
                Destroy(individualCanvasWhileDragging);
                individualCanvasWhileDragging = null;
            }
        }
    }
}
