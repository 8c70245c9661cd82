/*
 * Turns a click on the draggable button into one root command, checked in priority order. In
 * select mode the click toggles the move mark; otherwise a deletion-marked item is deleted;
 * otherwise the item is opened.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class Button : BaseInfoExtension
    {
        [SerializeField]
        private IxvoNo.uGUIForms.Overrides.ButtonDraggable buttonDraggable;

        protected override void Awake()
        {
            base.Awake();
            buttonDraggable.onEvent += OnButtonEvent;
        }

        private void OnButtonEvent(IxvoNo.Data.Enums.PointerEventTypes eType, PointerEventData eData)
        {
            // Only Click is acted on; every other pointer event type is ignored here.
            if (eType == IxvoNo.Data.Enums.PointerEventTypes.Click)
            {
                if (InfoRoot.InSelectMode.Value)
                {
                    InfoRoot.SetMarkedForMove(!InfoRoot.MarkedForMove.Value);
                    // Returning here keeps a select-mode click from also deleting or opening the
                    // item.
                    return;
                }
                if (InfoRoot.MarkedForDeletion.Value)
                {
                    InfoRoot.ProcessDeleteCommand();
                    return;
                }

                InfoRoot.ProcessOpenCommand();
            }
        }
   }
}
