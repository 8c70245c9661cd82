/*
 * Shows a stripe on a user card only when it holds an existing user whose id equals the scenario's
 * current user id. Empty and create-new cards hide it, and a missing stripe is skipped.
 */
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using IxvoNo.FenleLin.UI;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class SelfIndicatorBadge : Extension
    {
        [SerializeField]
        GameObject indicatorStripe;

        protected override void OnRootInit()
        {
            bool isSelf = false;

            if (InfoRoot.InitData.existing.HasValue)
            {
                isSelf = InfoRoot.InitData.existing.Value.userId == Scenario.CurrentUserId;
            }

            if (indicatorStripe != null)
            {
                indicatorStripe.SetActive(isSelf);
            }
        }
    }
}
