/*
 * Shows one of three groups of elements based on the root's deletion and selection flags,
 * refreshing whenever either flag changes.
 */
using IxvoNo.FenleLin.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class SelectionDependantSwitcher : BaseInfoExtension
    {
        [UnityEngine.SerializeField]
        private ElementBase[] normalStateRoots;

        [UnityEngine.SerializeField]
        private ElementBase[] selectedStateRoots;

        [UnityEngine.SerializeField]
        private ElementBase[] markedForDeletionStateRoots;

        protected override void Awake()
        {
            base.Awake();
            InfoRoot.Selected.OnValueChanged += OnSelectedChanged;
            InfoRoot.MarkedForDeletion.OnValueChanged += OnMarkedForDeletionChanged;
            // Applies the current flags at once so the right group is visible before any change
            // arrives.
            RefreshState();
        }

        private void OnSelectedChanged(bool a) => RefreshState();

        private void OnMarkedForDeletionChanged(bool a) => RefreshState();

        private void RefreshState()
        {
            // Exactly one group is visible for each combination. Marked for deletion shows the
            // deletion group whatever the selection; otherwise selected shows the selected group
            // and unselected shows the normal group.
            foreach (var element in normalStateRoots)
                element.SetVisible(!InfoRoot.MarkedForDeletion.Value && !InfoRoot.Selected.Value);
            foreach (var element in selectedStateRoots)
                element.SetVisible(!InfoRoot.MarkedForDeletion.Value && InfoRoot.Selected.Value);
            foreach (var element in markedForDeletionStateRoots)
                element.SetVisible(InfoRoot.MarkedForDeletion.Value);
        }
    }
}
