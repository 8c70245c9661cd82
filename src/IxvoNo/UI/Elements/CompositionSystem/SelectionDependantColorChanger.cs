/*
 * Fades a graphic's color to match the root's state and shows a border in select mode. Any change
 * to the selected, deletion, move or select-mode flags restarts a timed transition from the
 * current color to a new target. Update interpolates over unscaled time, so the fade also runs
 * while game time is paused or scaled. The border color is set instantly rather than faded.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public class SelectionDependantColorChanger : BaseInfoExtension
    {
        private const float transitionDuration = 0.2f;

        [SerializeField]
        private Graphic graphicsToChangeColor;
        [SerializeField]
        private Color normalStateColor; 
        [SerializeField]
        private Color selectedStateColor;
        [SerializeField]
        private Color markedForDeletionStateColor;
        [SerializeField]
        private Color markedForMoveStateColor;
        [SerializeField]
        private Graphic borderToChangeColor;
        [SerializeField]
        private Color markedForMoveBorderColor;

        private bool transitionActive;
        private Color colorFrom;
        private Color colorTo;
        private double startTime;

        protected override void Awake()
        {
            base.Awake();
            InfoRoot.Selected.OnValueChanged += OnSelectedChanged;
            InfoRoot.MarkedForDeletion.OnValueChanged += OnMarkedForDeletionChanged;
            InfoRoot.MarkedForMove.OnValueChanged += OnMarkedForMoveChanged;
            InfoRoot.InSelectMode.OnValueChanged += OnInSelectModeChanged;
            transitionActive = false;
            // Starting from the normal color gives the first transition a known origin.
            graphicsToChangeColor.color = normalStateColor;
            RefreshState();
        }

        private void Update()
        {
            if (transitionActive)
            {
                // Progress is elapsed unscaled seconds divided by 0.2. After 0.1 s, delta is 0.5,
                // giving the color halfway between colorFrom and colorTo.
                var delta = (float) (Time.unscaledTimeAsDouble - startTime) / transitionDuration;
                if (delta >= 1)
                {
                    graphicsToChangeColor.color = colorTo;
                    transitionActive = false;
                }
                // Color.Lerp clamps its factor to the 0 to 1 range, so a delta past 1 yields
                // exactly colorTo.
                graphicsToChangeColor.color = Color.Lerp(colorFrom, colorTo, delta);
            }
        }

        private void OnSelectedChanged(bool a) => RefreshState();
        private void OnMarkedForDeletionChanged(bool a) => RefreshState();
        private void OnMarkedForMoveChanged(bool a) => RefreshState();
        private void OnInSelectModeChanged(bool a) => RefreshState();

        private void RefreshState()
        {
            // Starting from the color currently shown keeps the fade continuous when a new change
            // interrupts a running transition.
            colorFrom = graphicsToChangeColor.color;
            // Deletion outranks the move mark, which outranks selection, so a move-marked item
            // shows the normal color even when selected.
            if (InfoRoot.MarkedForDeletion.Value)
                colorTo = markedForDeletionStateColor;
            else if (InfoRoot.MarkedForMove.Value)
                colorTo = normalStateColor;
            else if (InfoRoot.Selected.Value)
                colorTo = selectedStateColor;
            else
                colorTo = normalStateColor;
            startTime = Time.unscaledTimeAsDouble;
            transitionActive = true;

            if (borderToChangeColor != null)
            {
                // The border shows only when the item is both marked for move and in select mode.
                // Otherwise the same color is used with alpha set to 0, which hides it.
                var inSelectModeAndMarkedForMove = InfoRoot.MarkedForMove.Value && InfoRoot.InSelectMode.Value;
                var colorForBorderTarget = markedForMoveBorderColor;
                if (!inSelectModeAndMarkedForMove)
                    colorForBorderTarget.a = 0;
                borderToChangeColor.color = colorForBorderTarget;
            }
        }
    }
}
