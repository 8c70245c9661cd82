/*
 * Lets a team card act both as a drag source and as a drop target for merging teams. The root's
 * InDragNow flag picks the live role: while it is true the card is an active draggable, otherwise
 * an active drop zone. Both roles are inactive while the object is inactive in the hierarchy. Both
 * roles are registered with the scenario's drag-and-drop manager in Awake. When a card is dropped
 * here, Accept sends this root a merge command naming the dragged card's root.
 */
using System;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public class MergeTeamsWithDragAndDrop : Extension, IDraggable<DragAndDropIntention>, IDropZone<DragAndDropIntention>
    {
        public event Action OnDrop = () => { };

        /// <summary>
        /// Exposed to the manager only through the explicit interface properties, and updated by
        /// RefreshActivityState.
        /// </summary>
        readonly StatefulEventInt<bool> isDraggableActive = StatefulEventInt.Create(false);
        IStatefulEvent<bool> IDraggable<DragAndDropIntention>.IsActive => isDraggableActive;

        readonly StatefulEventInt<bool> isDropZoneActive = StatefulEventInt.Create(false);
        IStatefulEvent<bool> IDropZone<DragAndDropIntention>.IsActive => isDropZoneActive;

        public RectTransform RectTransform => transform as RectTransform;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed once in Awake, because OnRootInit does nothing here. The state is then
            // refreshed right away so it matches the current flag.
            InfoRoot.InDragNow.OnValueChanged += _ => RefreshActivityState();
            RefreshActivityState();

            Scenario.DragAndDropManager.Register(this as IDraggable<DragAndDropIntention>);
            Scenario.DragAndDropManager.Register(this as IDropZone<DragAndDropIntention>);

            // Re-raises the root's OnDrop as this component's own event.
            InfoRoot.OnDrop += () => OnDrop();
        }

        void OnEnable()
        {
            RefreshActivityState();
        }

        void OnDisable()
        {
            RefreshActivityState();
        }

        protected override void OnRootInit()
        {
            // Not expected to be reinited
        }

        /// <summary>
        /// Teams_MergeTeams is the only supported intention. Process and SetIntention do nothing
        /// for it and throw NotSupportedException for any other.
        /// </summary>
        public bool Supports(DragAndDropIntention intention)
        {
            switch (intention)
            {
                case DragAndDropIntention.Teams_MergeTeams:
                    return true;

                default:
                    return false;
            }
        }

        public void Process(DragAndDropIntention intention)
        {
            switch (intention)
            {
                case DragAndDropIntention.Teams_MergeTeams:
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The merge intention is always proposed and written to the out parameter. The result
        /// depends only on whether the draggable supports that intention.
        /// </summary>
        public bool Accepts(IDraggable<DragAndDropIntention> draggable, out DragAndDropIntention intention)
        {
            intention = DragAndDropIntention.Teams_MergeTeams;
            return draggable.Supports(intention);
        }

        public void Accept(DragAndDropIntention intention, IDraggable<DragAndDropIntention> draggable)
        {
            switch (intention)
            {
                case DragAndDropIntention.Teams_MergeTeams:
                    break;

                default:
                    throw new NotSupportedException();
            }

            // A draggable that supports merging but is not this component type causes
            // NotSupportedException.
            MergeTeamsWithDragAndDrop otherTeamToMergeWith = draggable as MergeTeamsWithDragAndDrop;

            if (otherTeamToMergeWith == null) throw new NotSupportedException();

            // This card's root is the drop target and raises OnMerge with itself first and the
            // dragged card's root second.
            InfoRoot.ProcessMergeCommand(otherTeamToMergeWith.InfoRoot);
        }

        public void SetIntention(DragAndDropIntention intention)
        {
            switch (intention)
            {
                case DragAndDropIntention.Teams_MergeTeams:
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        public void ResetIntention()
        {
        }


        /// <summary>
        /// Example: an active card with InDragNow true has its draggable active and its drop zone
        /// inactive. When InDragNow turns false the two swap. An inactive card has both false.
        /// </summary>
        void RefreshActivityState()
        {
            isDraggableActive.Set(gameObject.activeInHierarchy && InfoRoot.InDragNow.Value);
            isDropZoneActive.Set(gameObject.activeInHierarchy && !InfoRoot.InDragNow.Value);
        }
    }
}
