/*
 * Holds a list of Clamp instances; UpdateClamps destroys each one's GameObject and empties the
 * list, leaving none tracked.
 */
using System.Collections.Generic;
using BelnoMex.Products.Clamps;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
    public class ClampsTracker : MonoBehaviour
    {
        private List<Clamp> clampInstances = new List<Clamp>();


        public void UpdateClamps(IEnumerable<Controller.SnapMatchInfo> snaps)
        {
            ClearClamps();
        }
        
        private void ClearClamps()
        {
            foreach (Clamp clamp in clampInstances)
                Destroy(clamp.gameObject);
            
            clampInstances.Clear();
        }
    }
}
