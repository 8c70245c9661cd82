// Something that can be dragged onto an IDropZone<T>: says which intentions it supports and acts on the one dropped with.
using System;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Common.DragAndDropManager
{
    public interface IDraggable<T>
    {
        RectTransform RectTransform { get; }
        /// <summary>
        /// While IsActive.Value is false, the manager matches it with no zone and resets any
        /// intention it has.
        /// </summary>
        IStatefulEvent<bool> IsActive { get; }

        event Action OnDrop;

        bool Supports(T intention);
        void Process(T intention);
        void SetIntention(T intention);
        void ResetIntention();
    }
}
