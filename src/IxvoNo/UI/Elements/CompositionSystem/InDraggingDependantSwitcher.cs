/*
 * Activates one set of objects only while the root item is being dragged and another set only
 * while it is not. Both sets switch whenever the InDragNow flag changes.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class InDraggingDependantSwitcher : BaseInfoExtension
    {
        [SerializeField]
        private GameObject[] rootsToActivateOnlyWhenInDragging;
        [SerializeField]
        private GameObject[] rootsToActivateOnlyWhenNotInDragging;

        protected override void Awake()
        {
            base.Awake();
            InfoRoot.InDragNow.OnValueChanged += OnInDragNowChanged;
            // Applies the current flag immediately so the objects start in the right state before
            // any change arrives.
            OnInDragNowChanged(InfoRoot.InDragNow.Value);
        }

        private void OnInDragNowChanged(bool inDragNow)
        {
            foreach (var root in rootsToActivateOnlyWhenInDragging)
                root.SetActive(inDragNow);
            foreach (var root in rootsToActivateOnlyWhenNotInDragging)
                root.SetActive(!inDragNow);
        }
    }
}
