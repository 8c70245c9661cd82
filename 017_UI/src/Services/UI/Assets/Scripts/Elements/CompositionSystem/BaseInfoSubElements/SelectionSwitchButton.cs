using IxvoNo.FenleLin.UI;
using IxvoNo.Scenario;
using UnityTools.Common.Extensions;
using UnityEngine;
using UnityTools.UnityRuntime.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class SelectionSwitchButton : BaseInfoExtension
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
                InfoRoot.ProcessSuggestionForSelection(!InfoRoot.Selected.Value);
        }
   }
}
