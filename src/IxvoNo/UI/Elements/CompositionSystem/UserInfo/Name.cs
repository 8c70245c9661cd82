/*
 * Shows the user's display name through the localizator for existing users, and hides the label on
 * empty or create-new cards.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class Name : Extension
    {
        [SerializeField]
        TextLocalizator localizator;

        protected override void OnRootInit()
        {
            if(InfoRoot.InitData.existing.HasValue)
            {
                localizator.Init(InfoRoot.InitData.existing.Value.displayName);
                localizator.SetVisible(true);
            }
            else
            {
                localizator.SetVisible(false);
            }
        }
    }
}
