/*
 * Registers the item with the drag-and-drop manager as a draggable that supports only marking for
 * deletion. Its active state is the root's dragging flag, and the root's drop event is relayed as
 * its own OnDrop. Setting the intention marks the item for deletion, resetting clears the mark,
 * and processing runs the root's delete command.
 */
using System;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.DTS.Enums;
using IxvoNo.FenleLin.UI;
using IxvoNo.Scenario;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;
using UnityTools.UnityRuntime.UI.Element;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class MoveToTrashBin : BaseInfoExtension, IDraggable<DragAndDropIntention>
    {
        public RectTransform RectTransform => transform as RectTransform;
        public IStatefulEvent<bool> IsActive => InfoRoot.InDragNow;

        public event Action OnDrop = () => { };

        protected override void Awake()
        {
            base.Awake();
            Scenario.DragAndDropManager.Register(this);
            
            InfoRoot.OnDrop += () => OnDrop();
        }

        public bool Supports(DragAndDropIntention intention) => intention == DragAndDropIntention.MarkForDeletion;

        public void Process(DragAndDropIntention intention)
        {
            // Any intention other than MarkForDeletion throws, matching what Supports reports.
            if (intention != DragAndDropIntention.MarkForDeletion)
                throw new NotSupportedException();
            InfoRoot.ProcessDeleteCommand();
        }

        public void SetIntention(DragAndDropIntention intention)
        {
            if (intention != DragAndDropIntention.MarkForDeletion)
                throw new NotSupportedException();
            InfoRoot.SetMarkedForDeletion(true);
        }

        public void ResetIntention() => InfoRoot.SetMarkedForDeletion(false);
    }
}
