/*
 * On click, asks the root to toggle selection by suggesting the opposite of the current selected
 * flag. The flag itself changes only if a listener to the suggestion event sets it.
 */
using IxvoNo.FenleLin.UI;
using IxvoNo.Scenario;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class SelectionSwitchButton : BaseInfoExtension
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
            if (eType == IxvoNo.Data.Enums.PointerEventTypes.Click)
                InfoRoot.ProcessSuggestionForSelection(!InfoRoot.Selected.Value);
        }
   }
}
