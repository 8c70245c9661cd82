/*
 * Exposes a smart clamp's facing as a boolean option, where true means Back and false means Front.
 * Writes go through the main smart clamp option's Facing property when one is present, so the
 * attachment is reapplied; otherwise they go straight to the controller. Reads re-derive the flag
 * from the same source. When a main option is present, Awake adopts its facing instead of pushing
 * this option's default.
 */
namespace IxvoNo.SceneControllers.SmartClamps
{
    using IxvoNo.Helpers;
    using UnityEngine;
    using NameKey = IxvoNo.DTS.Localization.LocalizationKeyKeeper;

    /// <summary>
    /// Product option that controls whether a smart clamp faces front or back.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampFacing : ProductControllerOptionBase
    {
        public const string DefaultDisplayName = "Facing Back";

        /// <summary>
        /// Set by Configure from the main option's facing; SetValue falls back to it on unparsable
        /// input.
        /// </summary>
        public bool DefaultBack = false;
        public NameKey NameKey = new NameKey(DefaultDisplayName);
        public string DisplayName = DefaultDisplayName;
        public SmartClampController Controller;
        public ProductControllerOptionSmartClamp SmartClampOption;

        private bool currentBack;

        /// <summary>
        /// The getter resyncs first, so the flag follows facing changes made through the main
        /// option or controller.
        /// </summary>
        public bool ValueBool
        {
            get
            {
                SyncFromSmartClampState();
                return currentBack;
            }
            set
            {
                currentBack = value;
                ApplyFacing();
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

            currentBack = DefaultBack;

            // When a main option exists, its facing is read instead of applying DefaultBack, which
            // leaves the clamp's facing unchanged.
            if (SmartClampOption != null)
            {
                SyncFromSmartClampState();
            }
            else
            {
                ApplyFacing();
            }
        }

        public void Configure(SmartClampController controller, ProductControllerOptionSmartClamp smartClampOption, SmartClampFacing defaultFacing, string fallbackId, bool forceFallbackId)
        {
            Controller = controller != null ? controller : Controller;
            SmartClampOption = smartClampOption != null ? smartClampOption : SmartClampOption;

            // A null controller or option argument keeps the existing reference. The ID is
            // replaced only when forced or empty, and only by a non-empty fallback.
            if ((forceFallbackId || string.IsNullOrEmpty(ID)) && !string.IsNullOrEmpty(fallbackId))
            {
                ID = fallbackId;
            }

            DefaultBack = defaultFacing == SmartClampFacing.Back;
            currentBack = DefaultBack;
        }

        protected override string GetValue()
        {
            SyncFromSmartClampState();
            return Serializator.BoolToString(currentBack);
        }

        protected override void SetValue(string newValue)
        {
            // An empty value with a main option present only re-reads the facing. Without a main
            // option, an empty value falls through to DefaultBack.
            if (string.IsNullOrEmpty(newValue) && SmartClampOption != null)
            {
                SyncFromSmartClampState();
                return;
            }

            currentBack = Serializator.TryStringToBool(newValue, out bool value) ? value : DefaultBack;
            ApplyFacing();
        }

        private void ApplyFacing()
        {
            SmartClampFacing facing = currentBack ? SmartClampFacing.Back : SmartClampFacing.Front;
            if (SmartClampOption != null)
            {
                // This setter on the main option updates the controller, resyncs this component
                // and reapplies the attachment.
                SmartClampOption.Facing = facing;
            }
            else if (Controller != null)
            {
                Controller.SetFacing(facing);
            }
        }

        /// <summary>
        /// With neither source present, currentBack keeps its last value.
        /// </summary>
        private void SyncFromSmartClampState()
        {
            if (SmartClampOption != null)
            {
                currentBack = SmartClampOption.Facing == SmartClampFacing.Back;
            }
            else if (Controller != null)
            {
                currentBack = Controller.Facing == SmartClampFacing.Back;
            }
        }
    }
}
