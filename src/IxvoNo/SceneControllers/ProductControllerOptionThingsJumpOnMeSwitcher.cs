/*
 * Stores a boolean product option and converts it to and from its serialized string, with
 * DefaultValue used when the text cannot be parsed as a bool. The value is only stored; no code in
 * this class acts on it.
 */
using System.ComponentModel;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionThingsJumpOnMeSwitcher : ProductControllerOptionBase
    {
        public bool DefaultValue;

        private bool CurrentValue;

        public bool ValueBool
        {
            get => CurrentValue;
            set
            {
                CurrentValue = value;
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
    }
}
