/*
 * Shows the move-to-team button only for an existing user while the transfer feature is available,
 * and forwards clicks to the root's move-to-team command.
 */
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class MoveToTeamButton : Extension
    {
        [SerializeField]
        ButtonSimple button;

        protected override void Awake()
        {
            // With no button assigned, the first ButtonSimple in the children is used, counting
            // inactive ones. This is resolved before base.Awake runs.
            if (button == null)
            {
                button = GetComponentInChildren<ButtonSimple>(includeInactive: true);
            }

            base.Awake();

            button.OnClick += OnButtonClick;
        }

        protected override void OnRootInit()
        {
            button.SetVisible(Scenario.IsFeatureAvailable(SwitchableFeature.Teams_TransferUsersBetweenTeams)
                && InfoRoot.InitData.existing != null);
        }

        void OnButtonClick()
        {
            InfoRoot.ProcessMoveToTeamCommand();
        }
    }
}
