/*
 * Shows the existing user's email through a localizator when the root's init data carries an
 * existing entry, and hides the text otherwise. The check is re-run on every root initialization.
 */
using IxvoNo.FenleLin.UI;

namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class EMail : Extension
    {
        [UnityEngine.SerializeField]
        private TextLocalizator localizator;

        protected override void OnRootInit()
        {
            if (InfoRoot.InitData.existing is { } existing)
            {
                localizator.Init(InfoRoot.InitData.existing.Value.eMail);
                localizator.SetVisible(true);
            }
            else
            {
                localizator.SetVisible(false);
            }
        }
    }
}
