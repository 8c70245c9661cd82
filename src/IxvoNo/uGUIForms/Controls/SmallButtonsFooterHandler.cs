/*
 * Sets up a footer of five small buttons and localizes each label. Delete, revisions, measure and
 * full menu are wired to caller actions, and undo is wired to UndoHistory.UndoOneStep; a button
 * with a null action is hidden.
 */
using System;
using UnityEngine.UI;
using IxvoNo.DTS;
using BelnoMex.Core;
using TMPro;
namespace IxvoNo.uGUIForms.Controls
{
    public class SmallButtonsFooterHandler : Base
    {
        public Button deleteButton;
        public Button revisionsButton;
        public Button measureButton;
        public Button fullMenuButton;
        public Button undoButton;

        public TMP_Text deleteButtonText;
        public TMP_Text revisionsButtonText;
        public TMP_Text measureButtonText;
        public TMP_Text fullMenuButtonText;
        public TMP_Text undoButtonText;

        protected override TMP_Text MainTextLabel => null;

        public void Init(Action onDeleteButton, Action onRevisionsButton, Action onMeasureButton, Action onFullMenuButton)
        {
            // All five labels are localized, including those on buttons that end up hidden.
            Localize(deleteButtonText, DTS.Enums.LocalizationKey.Delete);
            Localize(revisionsButtonText, DTS.Enums.LocalizationKey.Revisions);
            Localize(measureButtonText, DTS.Enums.LocalizationKey.Measure);
            Localize(fullMenuButtonText, DTS.Enums.LocalizationKey.FullMenu);
            Localize(undoButtonText, DTS.Enums.LocalizationKey.Undo);

            SetupButton(deleteButton, onDeleteButton);
            SetupButton(revisionsButton, onRevisionsButton);
            SetupButton(measureButton, onMeasureButton);
            SetupButton(fullMenuButton, onFullMenuButton);
            // Undo is not supplied by the caller; it always steps the shared UndoHistory back
            // once.
            SetupButton(undoButton, UndoHistory.UndoOneStep);
        }

        /// <summary>
        /// A null action hides the button, and the listener's null check means a click on it would
        /// still do nothing.
        /// </summary>
        void SetupButton(Button button, Action onClick)
        {
            button.gameObject.SetActive(onClick != null);
            button.onClick.AddListener(() =>
            {
                if (onClick != null)
                    onClick();
            });
        }
    }
}
