/*
 * Dialogue line that displays the localized text of the answer the user chose.
 */
using IxvoNo;
using BelnoMex.Dialogues;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public class LineUser : LineBase
    {
        public void Init(DialogueLineUser userChoice)
        {
            textComponent.text = Core_old.GetLocalization().Localize(userChoice.localizationKey);
        }
    }
}
