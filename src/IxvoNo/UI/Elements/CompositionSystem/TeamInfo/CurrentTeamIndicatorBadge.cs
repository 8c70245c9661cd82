/*
 * Shows a stripe on a team card only when the card holds an existing team whose id equals the
 * scenario's current team id, and never while the badge is suppressed. Suppressing hides the
 * stripe at once. Clearing suppression runs no check, so the stripe returns only on the root's
 * next init.
 */
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using IxvoNo.FenleLin.UI;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public class CurrentTeamIndicatorBadge : Extension
    {
        [SerializeField]
        GameObject indicatorStripe;

        bool suppressed = false;

        public void SetSuppressed(bool value)
        {
            suppressed = value;

            if (suppressed && indicatorStripe != null)
            {
                indicatorStripe.SetActive(false);
            }
        }

        protected override void OnRootInit()
        {
            if (suppressed)
            {
                if (indicatorStripe != null)
                {
                    indicatorStripe.SetActive(false);
                }
                return;
            }

            bool isInCurrentTeam = false;

            // Empty and create-new cards have no team id, so they keep false and the stripe is
            // hidden.
            if (InfoRoot.InitData.existing.HasValue)
            {
                isInCurrentTeam = InfoRoot.InitData.existing.Value.teamId == Scenario.CurrentTeamId;
            }

            if (indicatorStripe != null)
            {
                indicatorStripe.SetActive(isInCurrentTeam);
            }
        }
    }
}
