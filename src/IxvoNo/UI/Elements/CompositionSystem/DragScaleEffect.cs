/*
 * Scales the element to reflect the root's drag state: default scale when idle, enlarged while
 * dragging, and shrunk while dragging and marked for deletion. It recomputes from both flags
 * whenever either changes, so the order of the two notifications does not matter.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class DragScaleEffect : BaseInfoExtension
    {
        [SerializeField]
        private float defaultScale = 1f;

        [SerializeField]
        private float inDragNowScale = 1.05f;

        [SerializeField]
        private float inDragNowAndMarkedForDeletionScale = 0.95f;

        protected override void Awake()
        {
            base.Awake();
            InfoRoot.MarkedForDeletion.OnValueChanged += OnMarkedForDeletionValueChanged;
            InfoRoot.InDragNow.OnValueChanged += OnInDragNowValueChanged;
            // Applies the current state at once, since the handlers fire only on later changes.
            RefreshState();
        }

        private void OnInDragNowValueChanged(bool obj) => RefreshState();

        private void OnMarkedForDeletionValueChanged(bool obj) => RefreshState();

        private void RefreshState()
        {
            if (InfoRoot.InDragNow.Value)
            {
                // With the defaults, a dragged item that is marked for deletion gets scale 0.95 on
                // every axis instead of 1.05.
                if(InfoRoot.MarkedForDeletion.Value)
                    transform.localScale = Vector3.one * inDragNowAndMarkedForDeletionScale;
                else
                    transform.localScale = Vector3.one * inDragNowScale;
            }
            else
            {
                transform.localScale = Vector3.one * defaultScale;
            }
        }
    }
}
