using IxvoNo.FenleLin.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class Button : BaseInfoExtension
    {
        [SerializeField]
        private UnityTools.UnityRuntime.UI.ButtonDraggable buttonDraggable;

        protected override void Awake()
        {
            base.Awake();
            buttonDraggable.OnEvent += OnButtonEvent;
        }

        private void OnButtonEvent(UnityTools.UnityRuntime.UI.PointerEventType eType, PointerEventData eData)
        {
            if (eType == UnityTools.UnityRuntime.UI.PointerEventType.Click)
            {
                if (InfoRoot.InSelectMode.Value)
                {
                    InfoRoot.SetMarkedForMove(!InfoRoot.MarkedForMove.Value);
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
