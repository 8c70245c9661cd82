/*
 * Bot line of a dialogue. It sets its localized text, creates one choice button per user answer
 * under a container, and raises OnUserChoice with the answer whose button was pressed. The
 * container is activated only when at least one choice was added.
 */
using IxvoNo;
using BelnoMex.Dialogues;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public class LineBot : LineBase
    {
        [SerializeField] private RectTransform userChoicesContainer;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action<DialogueLineUser> OnUserChoice = (DialogueLineUser _) => { };

        public void Init(DialogueLineBot lineInfo)
        {
            textComponent.text = Core_old.GetLocalization().Localize(lineInfo.localizationKey);
        }

        public void ShowUserChoices(IEnumerable<DialogueLineUser> userChoices)
        {
            bool hasChoices = false;
            foreach (DialogueLineUser userChoice in userChoices)
            {
                UserChoiceButton userChoiceButton = AddWindowPart<UserChoiceButton>(userChoicesContainer);
                userChoiceButton.Init(userChoice);
                userChoiceButton.Show();
                // Since C# 5 the foreach variable is fresh on each iteration, so each button's
                // lambda reports its own choice.
                userChoiceButton.OnButtonPressed += () => UserChoiceButtonPressed(userChoice);
                hasChoices = true;
            }

            userChoicesContainer.gameObject.SetActive(hasChoices);
        }

        public void HideUserChoices()
        {
            userChoicesContainer.gameObject.SetActive(false);
        }

        private void UserChoiceButtonPressed(DialogueLineUser userChoice)
        {
            OnUserChoice(userChoice);
        }
    }
}
