/*
 * Keeps a stack of document snapshots whose top is the last remembered state. RememberState pushes
 * the current snapshot only when the stack is empty or the snapshot differs from the top.
 * UndoOneStep pops the top only when the scene still equals it and an older state exists, then
 * applies the new top, so unremembered edits revert to the top first.
 */
using System.Collections;
using System.Collections.Generic;
using BelnoMex;
using IxvoNo.DTS.Products;
using UnityEngine;
using BelnoMex.Core;

namespace BelnoMex.Scene
{
    public class UndoHistory : MonoBehaviour
    {
        public bool CanUndo => history.Count > 0;

        private Stack<RevisionData> history = new Stack<RevisionData>();

        public void RememberState()
        {
            RevisionData currentState = SceneController.GetCurrent();

            if (history.Count == 0)
            {
                history.Push(currentState);
                return;
            }

            if (RevisionData.HasChangesToSave(history.Peek(), currentState) != RevisionDelta.None)
            {
                history.Push(currentState);
                return;
            }
        }

        public void UndoOneStep()
        {
            if (history.Count > 1 && RevisionData.HasChangesToSave(history.Peek(), SceneController.GetCurrent()) == RevisionDelta.None)
                history.Pop();

            if (history.Count > 0)
                SceneController.Apply(history.Peek());
        }

        public void JumpToCustomState(RevisionData state)
        {
            // The state before the jump is remembered so an undo can return to it.
            RememberState();

            history.Push(state);

            SceneController.Apply(state);
        }

        public void ClearHistory()
        {
            history.Clear();
        }
    }
}
