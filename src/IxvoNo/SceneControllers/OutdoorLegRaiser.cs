using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// Raises all wall content when an outdoor leg is active, so it sits on top of the leg rather than
    /// clipping through it. Child transforms named <see cref="LeftLegName"/> / <see cref="RightLegName"/>
    /// are treated as the legs; every other child is wall content and gets shifted up by
    /// <see cref="raiseHeight"/>.
    ///
    /// Leg visibility is re-evaluated every frame without a change callback.
    /// </summary>
    public class OutdoorLegRaiser : MonoBehaviour
    {
        public const string LeftLegName = "OutdoorLegLeft";
        public const string RightLegName = "OutdoorLegRight";

        [Tooltip("Vertical lift applied to the wall content when an outdoor leg is active, in metres. " +
                 "Seats the fabric bottom at the leg's fabric-seat height, derived from the reference " +
                 "assembly (egf_outdoor prefab), not the full leg height.")]
        [SerializeField] private float raiseHeight = 1.318f;

        /// <summary>
        /// Parallel lists: contentBaseY[i] is content[i]'s y as captured in Awake. The raise is
        /// always measured from that base, so it never accumulates. Children added after Awake are
        /// not moved.
        /// </summary>
        private readonly List<Transform> content = new List<Transform>();
        private readonly List<float> contentBaseY = new List<float>();

        private GameObject leftLeg;
        private GameObject rightLeg;
        private float appliedRaise;

        // When set, the raise is applied in the next LateUpdate even if no leg is active.
        private bool externalRaiseRequested;

        /// <summary>
        /// Requests a one-shot raise to be held for the current frame.
        /// </summary>
        public void RequestExternalRaiseThisFrame()
        {
            externalRaiseRequested = true;
        }

        private void Awake()
        {
            content.Clear();
            contentBaseY.Clear();

            foreach (Transform child in transform)
            {
                if (child.name == LeftLegName)
                {
                    leftLeg = child.gameObject;
                }
                else if (child.name == RightLegName)
                {
                    rightLeg = child.gameObject;
                }
                else
                {
                    content.Add(child);
                    contentBaseY.Add(child.localPosition.y);
                }
            }
        }

        private void LateUpdate()
        {
            bool externalRaise = externalRaiseRequested;
            // Cleared each frame, so an external raise lasts only while it is requested every
            // frame.
            externalRaiseRequested = false;

            // activeSelf, not activeInHierarchy: a leg counts by its own flag even under an
            // inactive parent.
            bool legsActive = (leftLeg != null && leftLeg.activeSelf) ||
                              (rightLeg != null && rightLeg.activeSelf);

            float raise = (legsActive || externalRaise) ? raiseHeight : 0f;
            // Writes happen only when the raise changes. appliedRaise starts at 0, so nothing is
            // touched until a raise is needed.
            if (Mathf.Approximately(raise, appliedRaise)) return;

            for (int i = 0; i < content.Count; i++)
            {
                Vector3 localPosition = content[i].localPosition;
                // Only y is rewritten, so x and z edits made by others survive.
                content[i].localPosition = new Vector3(
                    localPosition.x,
                    contentBaseY[i] + raise,
                    localPosition.z);
            }

            appliedRaise = raise;
        }
    }
}
