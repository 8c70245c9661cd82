/*
 * Shows an editable rotation value with a degree symbol and passes each finished numeric edit to
 * the supplied callback.
 */
using System;
using UnityEngine.UI;
using TMPro;
using IxvoNo.ExtendedComponents;

namespace IxvoNo.uGUIForms.Controls
{
    public class RotationHandler : Base
    {
        public NumericInputField inputRotation;
        public Text unitSymbol;

        const string degreesSymbol = "°";
        protected override TMP_Text MainTextLabel => null;


        /// <summary>
        /// The listener is added, not replaced, on every call.
        /// </summary>
        public void Init(float currentRotation, Action<float> onNewRotaionEntered)
        {
            inputRotation.SetValue(currentRotation);
            unitSymbol.text = degreesSymbol;
            inputRotation.onEndEditAsNumeric.AddListener(newValue => { onNewRotaionEntered(newValue); });
        }
    }
}
