/*
 * Holds the shared state of one composed UI item: selected, marked for deletion, marked for move,
 * select mode and dragging flags. Each flag is exposed as an observable stateful event that
 * extension components subscribe to. Extensions set these flags or call the Process methods, which
 * only raise the matching events so the item's owner can react. The root applies no rules linking
 * one flag to another.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.Scenario;
using UnityTools.Runtime.StatefulEvent;
using IxvoNo.DTS.Enums;
using UnityTools.Common;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class BaseInfoRoot : ElementBase, ISelectableElement
    {
        private readonly StatefulEventInt<bool> selected = StatefulEventInt.Create(false);
        public bool IsSelected => selected.Value;
        public IStatefulEvent<bool> Selected => selected;

        private readonly StatefulEventInt<bool> markedForDeletion = StatefulEventInt.Create(false);

        public IStatefulEvent<bool> MarkedForDeletion => markedForDeletion;

        private readonly StatefulEventInt<bool> markedForMove = StatefulEventInt.Create(false);

        public IStatefulEvent<bool> MarkedForMove => markedForMove;

        private readonly StatefulEventInt<bool> inSelectMode = StatefulEventInt.Create(false);
        public IStatefulEvent<bool> InSelectMode => inSelectMode;

        private readonly StatefulEventInt<bool> inDragNow = StatefulEventInt.Create(false);
        public IStatefulEvent<bool> InDragNow => inDragNow;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing is subscribed.
        /// </summary>
        public event Action OnOpen = () => { };
        public event Action OnDelete = () => { };
        public event Action OnDrop = () => { };
        public event Action<bool> OnSuggestedForSelection = (_)=> {};
        internal event Action OnInit = () => { };

        /// <summary>
        /// Counts how many times CallOnInit has run, so observers can tell repeated initializations
        /// apart.
        /// </summary>
        private int initCounter = 0;
        public int InitCounter => initCounter;

        public void SetSelected(bool selected) => this.selected.Set(selected);

        public void SetMarkedForDeletion(bool markedForDeletion) => this.markedForDeletion.Set(markedForDeletion);

        public void SetMarkedForMove(bool markedForMove) => this.markedForMove.Set(markedForMove);

        public void SetInSelectMode(bool inSelectMode) => this.inSelectMode.Set(inSelectMode);

        public void SetInDragNow(bool inDragNow) => this.inDragNow.Set(inDragNow);

        protected void CallOnInit()
        {
            // The counter is raised before OnInit fires, so handlers already see the new count.
            ++initCounter;
            OnInit();
        }

        public void ProcessDeleteCommand() => OnDelete();

        public void ProcessOpenCommand() => OnOpen();

        public void ProcessDropCommand() => OnDrop();

        /// <summary>
        /// Only forwards the suggested value; the selected flag changes only if a listener calls
        /// SetSelected.
        /// </summary>
        public void ProcessSuggestionForSelection(bool selected) => OnSuggestedForSelection(selected);
    }
}
