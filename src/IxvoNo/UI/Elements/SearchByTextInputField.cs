/*
 * Wraps a TextMeshPro input field and republishes its text as an observable UserInput value.
 * Showing or hiding clears the text, and once a show completes the field gets keyboard focus two
 * frames later. SetText replaces the text without the field's change callback and updates
 * UserInput directly.
 */
using System.Collections;
using UnityEngine;
using IxvoNo.FenleLin.UI;
using UnityTools.Runtime.StatefulEvent;
using UnityEngine.Events;
using static IxvoNo.Interfaces.IWindowsOverlay;
using IxvoNo.UI.Elements;
using TMPro;
using UnityEngine.EventSystems;
using UnityTools.Runtime.Promises;

namespace IxvoNo.UI.Elements
{
    public class SearchByTextInputField : ElementBase, ISearchByTextInputField
    {
        [SerializeField]
        private TMP_InputField inputField;

        private readonly StatefulEventInt<string> userInput = StatefulEventInt.Create(string.Empty);
        public IStatefulEvent<string> UserInput => userInput;

        protected override void Awake()
        {
            base.Awake();
            inputField.onValueChanged.AddListener(OnInputValueChanged);
            // Focusing the field does not select its existing text.
            inputField.onFocusSelectAll = false;
        }

        public override IPromise SetVisible(bool visible)
        {
            // Both showing and hiding clear the field and the observable value.
            inputField.text = string.Empty;
            userInput.Set(string.Empty);

            var result = base.SetVisible(visible);
            if (visible)
            {
                result.Done(() =>
                {
                    // Skips the coroutine if the object was destroyed or deactivated while the
                    // visibility change ran, since a coroutine cannot start on an inactive object.
                    if (this != null && isActiveAndEnabled)
                        StartCoroutine(ActivateNextFrame());
                });
            }
            return result;
        }

        private IEnumerator ActivateNextFrame()
        {
            yield return null;
            yield return null;
            if (this == null || inputField == null || EventSystem.current == null)
                yield break;
            // Clearing the selection first makes the next select call register as a change even
            // when the field was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.ActivateInputField();
        }

        public void SetText(string text)
        {
            text ??= string.Empty;
            inputField.SetTextWithoutNotify(text);
            // Puts the caret after the last character.
            inputField.stringPosition = text.Length;
            userInput.Set(text);
        }

        private void OnInputValueChanged(string inputValue) => userInput.Set(inputValue);
    }
}
