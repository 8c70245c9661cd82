/*
 * Holds a saved boolean option in a private field without acting on it here. GetValue and SetValue
 * convert it to and from a string through Serializator, and a string that fails to parse restores
 * DefaultValue.
 */
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionIJumpOnThingsSwitcher : ProductControllerOptionBase
    {
        public bool DefaultValue;

        private bool CurrentValue;

        public bool ValueBool
        {
            get => CurrentValue;
            set => CurrentValue = value;
        }

        protected override string GetValue()
        {
            return Serializator.BoolToString(ValueBool);
        }

        protected override void SetValue(string newValue)
        {
            if (Serializator.TryStringToBool(newValue, out var value))
                ValueBool = value;
            else
                ValueBool = DefaultValue;
        }
    }
}
