using System.Collections.Generic;
using IxvoNo.Common.LogHelper;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
    /*
     * We want to snap different products with different config's of snap points
     * At any moment we could place new product or remove product from scene
     * Thats why we want to have dynamical registration of product snap points
     *  - as we wanna do that from code, we wanna attach component to snapping scene, that will handle such updates dynamically
     * 
     */
    public class AnchorCollection : MonoBehaviour
    {
        public IEnumerable<SnappingAnchorInfo> AllSnappingAnchors => allSnappingAnchors;

        /// <summary>
        /// Evaluated lazily on each enumeration, so it reflects the anchors' states at that moment.
        /// Hidden anchors are skipped.
        /// </summary>
        public IEnumerable<SnappingAnchorInfo> ActiveSnappingAnchors
        {
            get
            {
                foreach (SnappingAnchorInfo anchor in AllSnappingAnchors)
                    if (anchor.Anchor.CurrentState != Anchor.States.Hidden)
                        yield return anchor;
            }
        }

        public IEnumerable<SnappingAnchorInfo> ActiveMovingSnappingAnchors
        {
            get
            {
                foreach (SnappingAnchorInfo snappingAnchorInfo in ActiveSnappingAnchors)
                    if (snappingAnchorInfo.IsMovingObject)
                        yield return snappingAnchorInfo;
            }
        }

        public IEnumerable<SnappingAnchorInfo> ActiveFixedSnappingAnchors
        {
            get
            {
                foreach (SnappingAnchorInfo snappingAnchorInfo in ActiveSnappingAnchors)
                    if (!snappingAnchorInfo.IsMovingObject)
                        yield return snappingAnchorInfo;
            }
        }
        
        private List<SnappingAnchorInfo> allSnappingAnchors = new List<SnappingAnchorInfo>();

        /// <summary>
        /// Every anchor shares the same owner and option id and starts Hidden. IsMovingObject stays
        /// false. Duplicates are not checked, so registering the same id twice adds its anchors
        /// twice.
        /// </summary>
        public void Register(ProductController productController, string optionInstanceId, IEnumerable<Anchor> snappingAnchors)
        {
            foreach (Anchor anchor in snappingAnchors)
            {
                allSnappingAnchors.Add(new SnappingAnchorInfo()
                {
                    Owner = productController,
                    OptionInstanceId = optionInstanceId,
                    Anchor = anchor
                });
                anchor.SetState(Anchor.States.Hidden);
            }
        }

        /// <summary>
        /// Removes every entry with this id. An unknown id is a no-op.
        /// </summary>
        public void Unregister(string optionInstanceId)
        {
            allSnappingAnchors.RemoveAll(x => x.OptionInstanceId == optionInstanceId);
        }

        public void ClearNulls()
        {
            // Iterates backwards so RemoveAt does not shift entries that are still unvisited.
            // Unity's == null also matches destroyed anchors.
            for (int i = allSnappingAnchors.Count - 1; i >= 0; i--)
                if (allSnappingAnchors[i].Anchor == null)
                {
                    Collector.LogError(this, "snapping anchor is null! removing");
                    allSnappingAnchors.RemoveAt(i);
                }
        }
    }

    public class SnappingAnchorInfo
    {
        public ProductController Owner;
        public string OptionInstanceId;
        public Anchor Anchor;
        public bool IsMovingObject;
    }
}
