using System.Collections.Generic;
using System.ComponentModel;
using IxvoNo.Configuration;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Root;
using BelnoMex;
using BelnoMex.Products.Clamps;
using BelnoMex.Scene.Snapping;
using UnityEngine;
using Controller = BelnoMex.Scene.Snapping.Controller;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// Creates one anchor bar between each pair of consecutive SnappingLine transforms. It
    /// registers them with the scene snapping controller under this instance's id.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSnappingBar : ProductControllerOptionBase, ISnappingSwitcher
    {
        public LocalizationKeyKeeper NameKey;
        public bool DefaultValue;
        public Transform[] SnappingLine;
        public ClampConfig[] clampConfigs;
        public float clampRotationPriority;
        private bool CurrentValue;
        private List<Anchor> snappingAnchorBars;
        private Controller registeredSnappingController;
        /// <summary>
        /// A fresh id for each component keys the registration, so Unregister removes only this
        /// option's anchors.
        /// </summary>
        private string instanceId = System.Guid.NewGuid().ToString();
        
        protected override void Awake()
        {
            base.Awake();
            // The iterator is turned into a list once so every later Register reuses the same
            // bars. Enumerating the iterator again would create new instances.
            snappingAnchorBars = new List<Anchor>(CreateSnappingBars());
            registeredSnappingController = BelnoMex.Core.SceneInstance<Controller>.Get();
            // This registers on Awake before any value is set, so the bars are registered until
            // ValueBool is set to false.
            registeredSnappingController.Register(ProductController, instanceId, snappingAnchorBars);
        }

        private void OnDestroy()
        {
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

                // The controller reference is cleared in OnDestroy, so it is fetched again if
                // missing.
                if (registeredSnappingController == null)
                {
                    registeredSnappingController = BelnoMex.Core.SceneInstance<Controller>.Get();
                }
                // Unregistering first means setting true twice does not register the same id
                // twice.
                registeredSnappingController.Unregister(instanceId);
                if (value)
                {
                    registeredSnappingController.Register(ProductController, instanceId, snappingAnchorBars);
                }
                else
                {
                    // Turning the option off also returns every bar to Hidden.
                    HideAllSnappingBars();
                }
            }
        }

        protected override string GetValue()
        {
            return Serializator.BoolToString(ValueBool);
        }

        protected override void SetValue(string newValue)
        {
            ValueBool = Serializator.TryStringToBool(newValue, out bool newValueBool)
                ? newValueBool
                : DefaultValue;
        }

        private IEnumerable<Anchor> CreateSnappingBars()
        {
            // N transforms give at most N-1 bars, and fewer than two give none. A pair with a
            // missing end is logged and skipped.
            for (int i = 1; i < SnappingLine.Length; i++)
            {
                Transform start = SnappingLine[i - 1];
                Transform end = SnappingLine[i];
                if (start && end)
                {
                    AnchorBar bar = Root.Root.LocalResources.GetInstance<AnchorBar>(start, false);
                    bar.Initialize(end, clampConfigs, clampRotationPriority);
                    bar.SetState(Anchor.States.Hidden);
                    yield return bar;
                }
                else
                {
                    Debug.LogError("Product ID " + ProductController.ID + " has snapping bar option attached but some snap points are missed, please check and fix.");
                }
            }
        }

        private void HideAllSnappingBars()
        {
            // Every entry was created as an AnchorBar, so the typed foreach cast holds.
            foreach (AnchorBar snappingBar in snappingAnchorBars)
            {
                snappingBar.SetState(Anchor.States.Hidden);
            }
        }

        /// <summary>
        /// Draws in the editor the same segments the bars are built from, and skips pairs with a
        /// missing end.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (SnappingLine == null) return;
            Gizmos.color = Color.green;
            for (int i = 1; i < SnappingLine.Length; i++)
            {
                Transform start = SnappingLine[i - 1];
                Transform end = SnappingLine[i];
                if (start && end)
                {
                    Gizmos.DrawLine(start.position, end.position);
                }
            }
            Gizmos.color = Color.white;
        }

        public LocalizationKeyKeeper GetLocalization()
        {
            return NameKey;
        }
    }
}
