/*
 * A UI form on the Document layer whose draggable button forwards each pointer event it raises to
 * the shared input system. Show and Hide only toggle the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data.Enums;
using UnityEngine.EventSystems;
using IxvoNo.Common.Promises;

namespace IxvoNo.Isolated.UI.Forms
{
    [ResourcesPath("UI/Forms/ClickThrough")]
    [UILayer(UILayers.Document)]
    public class ClickThrough : MonoBehaviour, IUIForm
    {
        [SerializeField]
        private ButtonDraggable buttonDraggable;

        private void Awake()
        {
            // The handler reads Core_old.InputSystem each time an event fires rather than holding
            // a reference.
            buttonDraggable.onEvent += (eventType, eventData) =>
            {
                Core_old.InputSystem.HandleDocumentEvent(eventType, eventData);
            };
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
