/*
 * Shows the settings button only for an existing team while the team-settings feature is
 * available. Clicks become the root's settings command, which raises its OnSettings event.
 */
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public class SettingsButton : Extension
    {
        [SerializeField]
        ButtonSimple button;

        protected override void Awake()
        {
            base.Awake();

            button.OnClick += OnButtonClick;
        }

        protected override void OnRootInit()
        {
            button.SetVisible(Scenario.IsFeatureAvailable(SwitchableFeature.Teams_TeamSettings)
                && InfoRoot.InitData.existing != null);
        }

        void OnButtonClick()
        {
            InfoRoot.ProcessSettingsCommand();
        }
    }
}
