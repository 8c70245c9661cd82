/*
 * A titled text input that strips leading and trailing line breaks, passes the cleaned text to
 * change and submit callbacks, and undoes a doubled paste. Initialize sets up the field and wires
 * the callbacks. Update compares the text with the previous frame and the clipboard on every
 * frame. SetWarning switches the title and field between normal and warning looks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Utility;
using TMPro;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms.Controls
{
    public class TitledInput : Base
    {
        /// <summary>
        /// Field text seen at the end of the previous Update, used to notice that the text has just
        /// changed.
        /// </summary>
        private string lastKnownInputFieldValue = "";
        
        public TMP_Text title;
        public MultimodeInput input;
        
        public Color normalColor;
        public Color warningColor;

        protected override TMP_Text MainTextLabel { get { return title; } }

        public void Initialize(Action<string> onSubmit, Action<string> onValueChanged = null, string defaultValue = null,
            InputField.ContentType contentType = InputField.ContentType.Standard, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            // Blanks the placeholder whether it is a TextMeshPro or a legacy Text component.
            if (input.placeholder is TMP_Text)
            {
                (input.placeholder as TMP_Text).text = null;
            }
            else if (input.placeholder is Text)
            {
                (input.placeholder as Text).text = null;
            }

            input.text = string.IsNullOrEmpty(defaultValue) ? string.Empty : defaultValue;
            input.contentType = contentType;
            input.keyboardType = keyboardType;
            input.onValueChanged.AddListener((newValue) =>
            {
                // Writes the trimmed text back before notifying, so callbacks never receive a
                // leading or trailing line break.
                input.text = clearEOL(newValue);
                if (onValueChanged != null)
                {
                    onValueChanged.Invoke(input.text);
                }
            });

            input.onEndEdit.AddListener((newValue) =>
            {
                input.text = clearEOL(newValue);
                if (onSubmit != null)
                {
                    onSubmit.Invoke(input.text);
                }
            });
        }

        private string clearEOL(string newValue)
        {
            // Only the ends are trimmed: a, newline, b, newline becomes a, newline, b.
            return newValue.Trim(new char[] { '\n', '\r' });
        }

        private void Update()
        {
            string prev = input.text;
            // The clipboard is trimmed the same way as typed text so it can be matched against the
            // field.
            string clipboard = string.IsNullOrEmpty(GUIUtility.systemCopyBuffer) ? "" : clearEOL(GUIUtility.systemCopyBuffer);

            // First, we need to catch the moment when Copy/Paste operation started.
            if (lastKnownInputFieldValue != input.text && !string.IsNullOrEmpty(clipboard))
            {
                // Example: clipboard ab, text xabab, caret 5. Both spans before the caret equal
                // ab, so the caret moves to 3 and one copy is removed, leaving xab. The length
                // check keeps both Substring starts from going below zero.
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    // And we need to detect Copy operation if there are more than one sequential copy/paste operations
                    if (
                        input.caretPosition >= (clipboard.Length * 2) &&
                        prev.Substring(input.caretPosition - clipboard.Length, clipboard.Length) == clipboard &&
                        prev.Substring(input.caretPosition - (clipboard.Length * 2), clipboard.Length) == clipboard)
                    {
                        // The caret moves first, so the removal range is computed from its new
                        // position.
                        input.caretPosition -= clipboard.Length;
                        input.text = prev.Remove(input.caretPosition - clipboard.Length, clipboard.Length);
                    }
                }
            }

            lastKnownInputFieldValue = input.text;
        }

        public void SetTitle(LocalizationKey text)
        {
            this.Localize(title, text);
        }

        public void SetTitle(LocalizationKey text, params object[] args)
        {
            this.Localize(title, text, args);
        }
        
        public void SetWarning(bool state)
        {
            title.fontStyle = state ? FontStyles.Bold : FontStyles.Normal;
            title.color = state ? warningColor : normalColor;
            // Also switches the input's mode so the field itself shows the warning.
            input.SetMode(state ? MultimodeInput.Mode.Warning : MultimodeInput.Mode.Normal);
        }
    }
}
