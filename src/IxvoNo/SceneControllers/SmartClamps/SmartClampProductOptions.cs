/*
 * Three option components that sit alongside a smart clamp and look up their partners lazily,
 * either on ProductController or on their own GameObject. The roof and wall options keep no value
 * of their own: any non-empty value written to them starts a targeting pick, and their button
 * label switches to a "change" key once the smart clamp option reports a target. The wall-only
 * movement option caches a bool, pushes it to the smart clamp option when one is present and
 * otherwise to the controller, and reads it back from the same source before reporting it.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.SceneControllers.SmartClamps {
    /// <summary>
    /// An empty menu path keeps this component out of Unity's Add Component menu.
    /// </summary>
    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampTargetRoof : ProductControllerOptionBase {
        public const string DefaultDisplayName = "Target Roof";

        public SmartClampTargetingPicker Picker;
        public ProductControllerOptionSmartClamp SmartClampOption;
        public LocalizationKeyKeeper NameKey = new LocalizationKeyKeeper("Target Roof");
        public string DisplayName = DefaultDisplayName;
        public const string ChangeRoofLocalizationKey = "Change Roof";

        /// <summary>
        /// The key is chosen in order: "Change Roof" once a roof target exists, otherwise NameKey
        /// if its key is non-empty, otherwise a fresh key built from DefaultDisplayName.
        /// </summary>
        public LocalizationKeyKeeper ButtonLabelKey {
            get {
                // Resolving here lets the label reflect an existing target even before Invoke has
                // ever run.
                ResolveSmartClampOption();
                if (SmartClampOption != null && SmartClampOption.HasRoofTarget) {
                    return new LocalizationKeyKeeper(ChangeRoofLocalizationKey);
                }

                if (!string.IsNullOrEmpty(NameKey.GetLocalizationKey())) {
                    return NameKey;
                }

                return new LocalizationKeyKeeper(DefaultDisplayName);
            }
        }

        public void Invoke() {
            // The picker is found lazily and then kept; if none is found, Invoke still resolves
            // the option but starts no targeting.
            if (Picker == null && ProductController != null) {
                Picker = ProductController.GetComponent<SmartClampTargetingPicker>();
            }
            ResolveSmartClampOption();

            if (Picker != null) {
                Picker.BeginRoofTargeting();
            }
        }

        private void ResolveSmartClampOption() {
            if (SmartClampOption == null && ProductController != null) {
                SmartClampOption = ProductController.GetComponent<ProductControllerOptionSmartClamp>();
            }
        }

        /// <summary>
        /// An empty value means nothing is saved for this option; it acts only through SetValue.
        /// </summary>
        protected override string GetValue() {
            return string.Empty;
        }

        protected override void SetValue(string newValue) {
            // An empty string is ignored, so restoring an empty saved value never starts
            // targeting; any other string, such as "1", starts a roof pick.
            if (string.IsNullOrEmpty(newValue)) return;
            Invoke();
        }
    }

    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampTargetWall : ProductControllerOptionBase {
        public const string DefaultDisplayName = "Target Wall";

        public SmartClampTargetingPicker Picker;
        public ProductControllerOptionSmartClamp SmartClampOption;
        public LocalizationKeyKeeper NameKey = new LocalizationKeyKeeper("Target Wall");
        public string DisplayName = DefaultDisplayName;
        public const string ChangeWallLocalizationKey = "Change Wall";

        /// <summary>
        /// The key order mirrors the roof option, with HasWallTarget deciding whether "Change Wall"
        /// is shown.
        /// </summary>
        public LocalizationKeyKeeper ButtonLabelKey {
            get {
                ResolveSmartClampOption();
                if (SmartClampOption != null && SmartClampOption.HasWallTarget) {
                    return new LocalizationKeyKeeper(ChangeWallLocalizationKey);
                }

                if (!string.IsNullOrEmpty(NameKey.GetLocalizationKey())) {
                    return NameKey;
                }

                return new LocalizationKeyKeeper(DefaultDisplayName);
            }
        }

        public void Invoke() {
            if (Picker == null && ProductController != null) {
                Picker = ProductController.GetComponent<SmartClampTargetingPicker>();
            }
            ResolveSmartClampOption();

            if (Picker != null) {
                // Like the roof option, any non-empty value reaching SetValue ends up here.
                Picker.BeginWallTargeting();
            }
        }

        private void ResolveSmartClampOption() {
            if (SmartClampOption == null && ProductController != null) {
                SmartClampOption = ProductController.GetComponent<ProductControllerOptionSmartClamp>();
            }
        }

        protected override string GetValue() {
            return string.Empty;
        }

        protected override void SetValue(string newValue) {
            if (string.IsNullOrEmpty(newValue)) return;
            Invoke();
        }
    }

    [AddComponentMenu("")]
    public class ProductControllerOptionSmartClampWallOnlyMovement : ProductControllerOptionBase {
        public const string DefaultDisplayName = "Wall-only movement";

        public LocalizationKeyKeeper NameKey = new LocalizationKeyKeeper("Wall-only movement");
        public string DisplayName = DefaultDisplayName;
        public bool DefaultWallOnlyMovement = false;

        public SmartClampController Controller;
        public ProductControllerOptionSmartClamp SmartClampOption;

        /// <summary>
        /// This is a cache: the ValueBool getter and GetValue refresh it from the clamp option or
        /// controller before returning it.
        /// </summary>
        private bool currentWallOnlyMovement;

        public bool ValueBool {
            get {
                SyncFromController();
                return currentWallOnlyMovement;
            }
            set {
                // The setter applies the value at once, so callers need not call anything else.
                currentWallOnlyMovement = value;
                ApplyMode();
            }
        }

        /// <summary>
        /// Missing references are filled from the same GameObject, then the default is applied,
        /// overwriting whatever wall-only state the clamp option or controller held.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            if (Controller == null) {
                Controller = GetComponent<SmartClampController>();
            }
            if (SmartClampOption == null) {
                SmartClampOption = GetComponent<ProductControllerOptionSmartClamp>();
            }
            currentWallOnlyMovement = DefaultWallOnlyMovement;
            ApplyMode();
        }

        public void Configure(
            SmartClampController controller,
            ProductControllerOptionSmartClamp smartClampOption,
            bool defaultWallOnlyMovement,
            string fallbackId,
            bool forceFallbackId) {
            // A null argument keeps the existing reference instead of clearing it.
            Controller = controller != null ? controller : Controller;
            SmartClampOption = smartClampOption != null ? smartClampOption : SmartClampOption;
            // ID is replaced only when forced or currently empty, and never with an empty
            // fallback.
            if (forceFallbackId || string.IsNullOrEmpty(ID)) {
                if (!string.IsNullOrEmpty(fallbackId)) {
                    ID = fallbackId;
                }
            }
            DefaultWallOnlyMovement = defaultWallOnlyMovement;
            // ApplyMode is not called, so the new default reaches the clamp option or controller
            // only on a later set or on Awake.
            currentWallOnlyMovement = DefaultWallOnlyMovement;
        }

        protected override string GetValue() {
            SyncFromController();
            return Serializator.BoolToString(currentWallOnlyMovement);
        }

        protected override void SetValue(string newValue) {
            bool parsed;
            // An unparseable string falls back to DefaultWallOnlyMovement; for example "abc" with
            // the default false turns wall-only movement off.
            currentWallOnlyMovement = Serializator.TryStringToBool(newValue, out parsed) ? parsed : DefaultWallOnlyMovement;
            ApplyMode();
        }

        private void ApplyMode() {
            // The smart clamp option takes precedence, so the controller is written only when no
            // option is found, never both.
            if (SmartClampOption != null) {
                SmartClampOption.WallOnlyMovement = currentWallOnlyMovement;
                return;
            }
            if (Controller != null) {
                Controller.SetWallOnlyMovement(currentWallOnlyMovement);
            }
        }

        private void SyncFromController() {
            if (SmartClampOption != null) {
                currentWallOnlyMovement = SmartClampOption.WallOnlyMovement;
                return;
            }
            // If neither source is available, the cached value is kept as it is.
            if (Controller != null) {
                currentWallOnlyMovement = Controller.WallOnlyMovement;
            }
        }
    }
}
