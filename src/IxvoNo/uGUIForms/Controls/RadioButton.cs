/*
 * Builds a single-choice row of buttons from a list of string values, using the existing buttons
 * as templates. Initialize grows or shrinks the set of buttons to match the values and labels each
 * one. It wires clicks to update a selected value that all the click closures share, then recolors
 * the buttons to mark the current choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace IxvoNo.uGUIForms.Controls
{
    public class RadioButton : Base
    {
        public Button[] buttons;
        public Color selectedColor;
        public Color notSelectedColor;

        protected override TMP_Text MainTextLabel => null;

        public virtual void Initialize(string[] values, string selectedValue, Action<string> onSelectedValueChanged)
        {
            var availableButtons = new List<Button>(buttons);

            // Extra buttons are clones of the first one, placed under the same parent with its
            // scale copied.
            while (availableButtons.Count < values.Length)
            {
                var newButton = Instantiate(availableButtons[0]);
                newButton.GetComponent<RectTransform>().SetParent(availableButtons[0].GetComponent<RectTransform>().parent);
                newButton.GetComponent<RectTransform>().localScale = availableButtons[0].GetComponent<RectTransform>().localScale;
                availableButtons.Add(newButton);
            }

            // Surplus buttons are destroyed from the front, so the trailing ones are kept.
            while (availableButtons.Count > values.Length)
            {
                Destroy(availableButtons[0].gameObject);
                availableButtons.RemoveAt(0);
            }

            // selectedValue is a captured parameter, so clicks update it and this closure always
            // reads the latest selection.
            Action updateSelectedColor = () =>
            {
                for (var i = 0; i < values.Length; i++)
                    availableButtons[i].GetComponent<Image>().color = values[i] == selectedValue ? selectedColor : notSelectedColor;
            };

            for (var i = 0; i < values.Length; i++)
            {
                // Copying into a local gives each listener its own value instead of the shared
                // loop variable.
                string innerValue = values[i];
                availableButtons[i].onClick.AddListener(() =>
                {
                    // Clicking the already-selected button changes nothing and raises no callback.
                    if (innerValue != selectedValue)
                    {
                        selectedValue = innerValue;
                        updateSelectedColor();
                        onSelectedValueChanged(selectedValue);
                    }
                });

                // Prefers a TextMeshPro label and falls back to a legacy Text label; a button with
                // neither stays unlabeled.
                var text = availableButtons[i].GetComponentInChildren<TMP_Text>();
                if (text)
                    text.text = innerValue;
                else
                {
                    var textUGUI = availableButtons[i].GetComponentInChildren<Text>();
                    if (textUGUI) 
                        textUGUI.text = innerValue; 
                }
                                         
            }

            updateSelectedColor();
            // Stores the resized set so later calls start from the current buttons.
            buttons = availableButtons.ToArray();
        }
    }
}
