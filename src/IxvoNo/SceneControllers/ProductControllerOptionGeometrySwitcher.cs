/*
 * Shows or hides one GameObject through a saved boolean option and mirrors that visibility into a
 * stateful event that other code reads through GetPartState. The option base class reads and
 * writes the value as a string through GetValue and SetValue, which convert with Serializator. A
 * string that fails to parse falls back to DefaultValue.
 */
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionGeometrySwitcher : ProductControllerOptionBase, ISwitchablePart
    {
        private StatefulEventInt<bool>  state = StatefulEventInt.Create(false);


        public LocalizationKeyKeeper NameKey;
        public GameObject GameObjectToActivate;

        public bool DefaultValue;

        public IStatefulEvent<bool> GetPartState()
        {
            return state;
        }

        public bool ValueBool
        {
            // The getter reads activeSelf rather than the event, so it reports the object's real
            // state even if something else toggled it.
            get => GameObjectToActivate.activeSelf;
            set
            {
                GameObjectToActivate.SetActive(value);
                // The event is set after SetActive, so listeners see the object already in its new
                // state.
                state.Set(value);
            }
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
