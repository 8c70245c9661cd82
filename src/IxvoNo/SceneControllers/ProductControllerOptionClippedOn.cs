/*
 * Boolean option that passes its value to a ProductControllerClipOnTarget through SetClippedOn.
 * The target comes from the inspector or from the same object. The value is serialized as a bool
 * string, and SetValue falls back to DefaultValue when parsing fails.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionClippedOn : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public ProductControllerClipOnTarget Target;
        public bool DefaultValue = true;

        private bool currentValue;

        public bool ValueBool
        {
            get => currentValue;
            set
            {
                currentValue = value;
                ApplyToTarget();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (Target == null)
            {
                Target = GetComponent<ProductControllerClipOnTarget>();
            }
        }

        protected override string GetValue()
        {
            return Serializator.BoolToString(ValueBool);
        }

        protected override void SetValue(string newValue)
        {
            ValueBool = Serializator.TryStringToBool(newValue, out var result) ? result : DefaultValue;
        }

        private void ApplyToTarget()
        {
            // The lookup is repeated here so that assigning ValueBool still reaches a target that
            // was not resolved in Awake; with none found, the value is only stored.
            if (Target == null)
            {
                Target = GetComponent<ProductControllerClipOnTarget>();
            }

            if (Target != null)
            {
                Target.SetClippedOn(ValueBool);
            }
        }
    }
}
