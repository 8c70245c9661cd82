/*
 * Base for snapping anchors: subclasses compute how another anchor would snap onto them, while
 * this class drives the anchor's look from its state and keeps the clamp settings subclasses pass
 * in. Normal and Highlighted enable the renderer with the matching shared material, and Hidden
 * disables it. Anchors begin hidden on Awake.
 */
using IxvoNo.Common.Serialization;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using UnityEngine;

namespace BelnoMex.Scene.Snapping
{
    public abstract class Anchor : MonoBehaviour
    {
        [SerializeField] protected Transform indicatorTransform;
        [SerializeField] protected Material normalMaterial;
        [SerializeField] protected Material highlightedMaterial;
        [SerializeField] protected Renderer materialChangeTarget;

        private States currentState;
        private ClampConfig[] clampConfigs;
        private float clampRotationPriority;
        
        public enum States
        {
            Normal,
            Highlighted,
            Hidden
        }

        /// <summary>
        /// Implementations report the offset and squared distance for snapping the given anchor
        /// against this one, with success false when no match exists.
        /// </summary>
        public abstract Controller.SnapMatchInfo GetMatchInfo(Anchor snapPointMoving);

        public States CurrentState => currentState;
        public ClampConfig[] ClampConfigs => clampConfigs;
        public float ClampRotationPriority => clampRotationPriority;
        
        private void Awake()
        {
            SetState(States.Hidden);
        }

        public void SetState(States newState)
        {
            // Hidden leaves the renderer's material as it was and only disables the renderer.
            currentState = newState;
            switch (newState)
            {
                case States.Normal:
                    materialChangeTarget.enabled = true;
                    materialChangeTarget.sharedMaterial = normalMaterial;
                    break;
                case States.Highlighted:
                    materialChangeTarget.enabled = true;
                    materialChangeTarget.sharedMaterial = highlightedMaterial;
                    break;
                case States.Hidden:
                    materialChangeTarget.enabled = false;
                    break;
            }
        }

        protected void SetClampConfigs(ClampConfig[] clampConfigs, float clampRotationPriority)
        {
            this.clampConfigs = clampConfigs;
            this.clampRotationPriority = clampRotationPriority;
        }

        /// <summary>
        /// Does nothing by default; AnchorPoint overrides it to swap its free and snapped objects.
        /// </summary>
        public virtual void NotifyAboutSnappedNeighbour(bool hasNeighbours)
        {
            
        }
    }
}
