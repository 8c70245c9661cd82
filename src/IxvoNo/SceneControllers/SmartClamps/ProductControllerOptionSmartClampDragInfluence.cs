/*
 * Exposes a smart clamp's drag-influence mode as a boolean option, where true means
 * DriveConnectedAssembly and false means ClampOnly. Writes go through the main smart clamp
 * option's DragInfluenceMode property when one is present, and otherwise straight to the
 * controller. Reads re-derive the flag from the same source, so the stored bool acts as a cache.
 * The main option calls Configure to set this option's references, ID and default.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
    using IxvoNo.Helpers;
    using IxvoNo.DTS.Localization;
    using UnityEngine;

    /// <summary>
    /// Product option that controls whether connected parts move together with the smart clamp.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampDragInfluence : ProductControllerOptionBase
    {
        public const string DefaultDisplayName = "Move connected parts with clamp";

        /// <summary>
        /// Used as the current value after Configure and as the fallback when SetValue cannot parse
        /// its input.
        /// </summary>
        public bool DefaultMoveConnectedPartsWithClamp = false;
        public LocalizationKeyKeeper NameKey = new LocalizationKeyKeeper(DefaultDisplayName);
        public string DisplayName = DefaultDisplayName;
        public SmartClampController Controller;
        public ProductControllerOptionSmartClamp SmartClampOption;

        private bool currentMoveConnectedPartsWithClamp;

        /// <summary>
        /// The getter re-reads the mode first, so a change made elsewhere on the main option or
        /// controller is reflected here.
        /// </summary>
        public bool ValueBool
        {
            get
            {
                SyncFromController();
                return currentMoveConnectedPartsWithClamp;
            }
            set
            {
                currentMoveConnectedPartsWithClamp = value;
                ApplyMode();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (Controller == null)
            {
                Controller = GetComponent<SmartClampController>();
            }

            if (SmartClampOption == null)
            {
                SmartClampOption = GetComponent<ProductControllerOptionSmartClamp>();
            }

            // Awake pushes the default flag into the mode source through ApplyMode.
            currentMoveConnectedPartsWithClamp = DefaultMoveConnectedPartsWithClamp;
            ApplyMode();
        }

        /// <summary>
        /// A null controller or option argument keeps the existing reference. The ID is replaced
        /// only when forced or empty, and only by a non-empty fallback.
        /// </summary>
        public void Configure(SmartClampController controller, ProductControllerOptionSmartClamp smartClampOption, SmartClampDragInfluenceMode defaultMode, string fallbackId, bool forceFallbackId)
        {
            Controller = controller != null ? controller : Controller;
            SmartClampOption = smartClampOption != null ? smartClampOption : SmartClampOption;

            if ((forceFallbackId || string.IsNullOrEmpty(ID)) && !string.IsNullOrEmpty(fallbackId))
            {
                ID = fallbackId;
            }

            DefaultMoveConnectedPartsWithClamp = defaultMode == SmartClampDragInfluenceMode.DriveConnectedAssembly;
            // Configure sets the current value from the given mode but does not apply it.
            currentMoveConnectedPartsWithClamp = DefaultMoveConnectedPartsWithClamp;
        }

        protected override string GetValue()
        {
            SyncFromController();
            return Serializator.BoolToString(currentMoveConnectedPartsWithClamp);
        }

        protected override void SetValue(string newValue)
        {
            // An unparsable string falls back to DefaultMoveConnectedPartsWithClamp.
            currentMoveConnectedPartsWithClamp = Serializator.TryStringToBool(newValue, out bool value)
                ? value
                : DefaultMoveConnectedPartsWithClamp;
            ApplyMode();
        }

        private void ApplyMode()
        {
            SmartClampDragInfluenceMode mode = currentMoveConnectedPartsWithClamp
                ? SmartClampDragInfluenceMode.DriveConnectedAssembly
                : SmartClampDragInfluenceMode.ClampOnly;

            // The main option is preferred because its setter also updates the controller and
            // resyncs this companion.
            if (SmartClampOption != null)
            {
                SmartClampOption.DragInfluenceMode = mode;
            }
            else if (Controller != null)
            {
                Controller.SetDragInfluenceMode(mode);
            }
        }

        private void SyncFromController()
        {
            // With neither source present, the mode counts as ClampOnly, so the flag reads false.
            SmartClampDragInfluenceMode mode = SmartClampDragInfluenceMode.ClampOnly;
            if (SmartClampOption != null)
            {
                mode = SmartClampOption.DragInfluenceMode;
            }
            else if (Controller != null)
            {
                mode = Controller.DragInfluenceMode;
            }

            currentMoveConnectedPartsWithClamp = mode == SmartClampDragInfluenceMode.DriveConnectedAssembly;
        }
    }
}
