// A zone an IDraggable<T> can be dropped on: decides which intention a draggable gets and accepts it on drop.
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Common.DragAndDropManager
{
    public interface IDropZone<T>
    {
        RectTransform RectTransform { get; }
        IStatefulEvent<bool> IsActive { get; }

        /// <summary>
        /// Asked only when this zone overlaps the draggable more than every zone accepted so far.
        /// Returning false skips this zone.
        /// </summary>
        bool Accepts(IDraggable<T> draggable, out T intention);
        void Accept(T intention, IDraggable<T> draggable);
        void SetIntention(T intention);
        void ResetIntention();
    }
}
