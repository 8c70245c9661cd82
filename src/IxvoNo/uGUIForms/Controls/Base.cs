/*
 * Gives every uGUI control a shared label API and a way to create child controls. Each SetLabel
 * overload first checks the label that the subclass exposes. It then passes a localization key or
 * literal text, with any format arguments, to the inherited Localize or SetCustomText.
 * InstantiateControl takes a control prefab from the ControlsContainer resource, clones it, and
 * parents the clone.
 */
using TMPro;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
    public abstract class Base : IxvoNo.UI.Controls.Base
    {
        /// <summary>
        /// Subclasses return the label that SetLabel writes to. Returning null turns every SetLabel
        /// overload into a no-op.
        /// </summary>
        protected abstract TMP_Text MainTextLabel { get; }

        protected T InstantiateControl<T>(Transform parent) where T : MonoBehaviour
        {
            var prefab = Root.Root.LocalResources.GetPrefab<ControlsContainer>(true, null).GetControl<T>();
            var instance = UnityEngine.Object.Instantiate(prefab);
            instance.transform.SetParent(parent);
            // SetParent keeps the world transform by default, which can change the local scale
            // under a scaled parent, so the prefab's own local scale is applied again.
            instance.transform.localScale = prefab.transform.localScale;
            return instance;
        }

        #region Set Label
        public void SetLabel(DTS.Enums.LocalizationKey labelKey, params object[] args)
        {
            // Unity's bool conversion also treats a destroyed label as missing, so the call is
            // skipped in that case.
            if (MainTextLabel)
            {
                Localize(MainTextLabel, labelKey, args);
            }
        }

        public void SetLabel(DTS.Localization.LocalizationKeyKeeper labelKey, params object[] args)
        {
            if (MainTextLabel)
            {
                Localize(MainTextLabel, labelKey, args);
            }
        }

        public void SetLabel(string text, params object[] args)
        {
            if (MainTextLabel)
            {
                SetCustomText(MainTextLabel, text, args);
            }
        }

        public void SetLabel(string text)
        {
            if (MainTextLabel)
            {
                SetCustomText(MainTextLabel, text);
            }
        }

        public void SetLabelEmpty()
        {
            if (MainTextLabel)
            {
                SetCustomText(MainTextLabel, string.Empty);
            }
        }
        #endregion
    }
}
