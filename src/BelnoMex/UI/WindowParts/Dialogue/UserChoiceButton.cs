/*
 * Button for one dialogue answer, showing its localized text in the answer's own text and
 * background colors.
 */
using IxvoNo;
using BelnoMex.Dialogues;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public class UserChoiceButton : BaseButton
    {
        [SerializeField] private TextMeshProUGUI textComponent;
        [SerializeField] private Image buttonBackground;
        [SerializeField] private LayoutElement layoutElementComponent;

        public void Init(DialogueLineUser lineInfo)
        {
            textComponent.text = Core_old.GetLocalization().Localize(lineInfo.localizationKey);
            buttonBackground.color = lineInfo.answerButtonBackgroundColor;
            textComponent.color = lineInfo.answerButtonTextColor;

            // Flexible width follows text length. In a shared row, a 12-character label gets twice
            // the spare width of a 6-character one.
            layoutElementComponent.flexibleWidth = textComponent.text.Length;
        }
    }
}
