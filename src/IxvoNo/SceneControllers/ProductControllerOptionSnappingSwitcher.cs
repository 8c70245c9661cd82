/*
 * Registers a product's snap points with the scene's snapping controller and keeps a boolean
 * option value. Awake fetches the controller and registers the product controller under a
 * per-instance GUID key with a lazy sequence of anchors. NotifyAboutSnapPointsUpdate unregisters
 * and registers again under the same key so edited marker lists are picked up, and OnDestroy
 * unregisters. Anchors are created once per marker transform and cached, so re-registration reuses
 * them. The boolean value is only stored and serialized here.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Configuration;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Root;
using BelnoMex;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using UnityEngine;
using Controller = BelnoMex.Scene.Snapping.Controller;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionSnappingSwitcher : ProductControllerOptionBase, ISnappingSwitcher
    {
        [Serializable]
        public struct SnappingPointInfo
        {
            public Transform snapPointMarker;
            public GameObject activateOnlyWhenFree;
            public GameObject activateOnlyWhenSnapped;
        }
        
        public LocalizationKeyKeeper NameKey;
        public bool DefaultValue;

        public List<Transform> SnappingPoints;
        public ClampConfig[] clampConfigs;
        public float clampRotationPriority;
        
        public List<SnappingPointInfo> snappingPointsExtended;

        private bool CurrentValue;

        private readonly Dictionary<Transform, Anchor> snappingAnchorPointsCache = new Dictionary<Transform, Anchor>();
        /// <summary>
        /// Key for Register and Unregister; a fresh GUID per component keeps several of these
        /// components apart on the same controller.
        /// </summary>
        private string instanceId = Guid.NewGuid().ToString();
        private Controller registeredSnappingController;

        protected override void Awake()
        {
            base.Awake();
            registeredSnappingController = BelnoMex.Core.SceneInstance<Controller>.Get();
            // CreateSnappingPoints is an iterator, so anchors are created only when the controller
            // enumerates the sequence, not here.
            registeredSnappingController.Register(ProductController, instanceId, CreateSnappingPoints());
        }

        private void OnDestroy()
        {
            // Skips unregistering when no controller is held; clearing the field lets
            // NotifyAboutSnapPointsUpdate fetch one again.
            if (registeredSnappingController == null) return;
            registeredSnappingController.Unregister(instanceId);
            registeredSnappingController = null;
        }

        public bool ValueBool
        {
            get => CurrentValue;
            set
            {
                CurrentValue = value;
            }
        }

        private IEnumerable<Anchor> CreateSnappingPoints()
        {
            // Extended markers are yielded before plain ones; a marker listed in both lists yields
            // the anchor cached from its extended entry twice.
            if (snappingPointsExtended != null)
            {
                foreach (var info in snappingPointsExtended)
                {
                    if (info.snapPointMarker)
                    {
                        yield return GetAnchor(info);
                    }
                    else
                    {
                        // A missing marker is logged and skipped; the rest of the sequence still
                        // follows.
                        Debug.LogError("Product ID " + ProductController.ID + " has snapping option attached but some snap points are missed, please check and fix.");
                    }
                }
            }
            
            if (SnappingPoints != null)
            {
                foreach (Transform point in SnappingPoints)
                {
                    if (point)
                    {
                        yield return GetAnchor(point);
                    }
                    else
                    {
                        Debug.LogError("Product ID " + ProductController.ID + " has snapping option attached but some snap points are missed, please check and fix.");
                    }
                }
            }
        }

        /// <summary>
        /// A plain marker gets null for both activation objects.
        /// </summary>
        private Anchor GetAnchor(Transform pointMarker)
        {
            return GetAnchor(new SnappingPointInfo() {snapPointMarker = pointMarker});
        }
        
        private Anchor GetAnchor(SnappingPointInfo pointInfo)
        {
            // Keyed by marker transform: the first request obtains an AnchorPoint from
            // LocalResources, initializes it with the activation objects and clamp settings, hides
            // it and caches it. Later requests, including re-registration, return the cached
            // anchor as it is, even if the info differs.
            if(!snappingAnchorPointsCache.ContainsKey(pointInfo.snapPointMarker))
            {
                AnchorPoint point = Root.Root.LocalResources.GetInstance<AnchorPoint>(pointInfo.snapPointMarker, false);
                point.Initialize(pointInfo.activateOnlyWhenFree, pointInfo.activateOnlyWhenSnapped, clampConfigs, clampRotationPriority);
                point.SetState(Anchor.States.Hidden);
                snappingAnchorPointsCache.Add(pointInfo.snapPointMarker, point);
            }

            return snappingAnchorPointsCache[pointInfo.snapPointMarker];
        }

        public void NotifyAboutSnapPointsUpdate()
        {
            if (registeredSnappingController == null)
            {
                // Fetches the scene controller again when none is held, e.g. after OnDestroy
                // cleared it or before Awake has run.
                registeredSnappingController = BelnoMex.Core.SceneInstance<Controller>.Get();
            }
            // Unregistering first keeps one registration per instanceId; new markers get new
            // anchors, and removed markers are no longer yielded but stay in the cache.
            registeredSnappingController.Unregister(instanceId);
            registeredSnappingController.Register(ProductController, instanceId, CreateSnappingPoints());
        }

        protected override string GetValue()
        {
            return Serializator.BoolToString(ValueBool);
        }

        protected override void SetValue(string newValue)
        {
            // Unparsable text falls back to DefaultValue.
            ValueBool = Serializator.TryStringToBool(newValue, out bool newValueBool)
                ? newValueBool
                : DefaultValue;
        }

        public LocalizationKeyKeeper GetLocalization()
        {
            return NameKey;
        }
    }
}
