/*
 * Lets the user pick an external renderer job type through toggles, each bound to one type, and
 * exposes the choice as an observable value. Toggle changes write the value, and each value change
 * pushes the matching on/off state back to every toggle. From Start it also follows the scenario's
 * renderer availability and enabled flags. Unless both are true, the toggles become
 * non-interactive, only the Rkit toggle stays visible, and the selection is forced to Rkit.
 */
using System;
using IxvoNo.FenleLin.UI;
using static IxvoNo.Interfaces.IWindowsOverlay;
using IxvoNo.DTS.Enums;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements
{
    public class ExternalRendererJobTypeSwitcher : ElementBase, IEnumSwitcher<ExternalRendererJobType>
    {
        private const ExternalRendererJobType jobTypeAvailableWithoutExternalRenderer = ExternalRendererJobType.Rkit;
        [SerializeField]
        private Toggle[] toggles;

        private readonly StatefulEventInt<ExternalRendererJobType> selectedValue =
            StatefulEventInt.CreateEnum(ExternalRendererJobType.DaWebCat);

        public IStatefulEvent<ExternalRendererJobType> SelectedValue => selectedValue;

        protected override void Awake()
        {
            base.Awake();
            // Each handler captures its own toggle. A toggle turned on selects its type, and a
            // toggle turned off selects the Invert() result of its type.
            foreach (var toggle in toggles)
                toggle.buttonToggle.State.OnValueChanged += newState =>
                {
                    if (newState)
                        selectedValue.Set(toggle.externalRendererJobType);
                    else
                        selectedValue.Set(toggle.externalRendererJobType.Invert());
                };
            selectedValue.OnValueChanged += OnSelectedValueChanged;
            // Syncs the toggle states with the initial value, DaWebCat, before any change arrives.
            OnSelectedValueChanged(selectedValue.Value);
        }

        private void Start()
        {
            Scenario.ExternalRendererAvailable.OnValueChanged += OnExternalRendererAvailableChanged;
            Scenario.ExternalRendererEnabled.OnValueChanged += OnExternalRendererEnabledChanged;
            RefreshToggleState();
        }

        /// <summary>
        /// Removes the scenario subscriptions made in Start, so later scenario changes no longer
        /// reach this component.
        /// </summary>
        private void OnDestroy()
        {
            Scenario.ExternalRendererAvailable.OnValueChanged -= OnExternalRendererAvailableChanged;
            Scenario.ExternalRendererEnabled.OnValueChanged -= OnExternalRendererEnabledChanged;
        }

        public void SetValue(ExternalRendererJobType externalRendererJobType) =>
            selectedValue.Set(externalRendererJobType);

        private void OnSelectedValueChanged(ExternalRendererJobType externalRendererJobType)
        {
            foreach (var toggle in toggles)
                toggle.buttonToggle.SetState(toggle.externalRendererJobType == externalRendererJobType);
        }

        private void OnExternalRendererAvailableChanged(bool externalRendererAvailable) =>
            RefreshToggleState();

        private void OnExternalRendererEnabledChanged(bool externalRendererEnabled) =>
            RefreshToggleState();

        private void RefreshToggleState()
        {
            // Example: available is true but enabled is false, so enable is false. Every toggle
            // except Rkit is hidden, none can be clicked, and the value is set to Rkit.
            var enable = Scenario.ExternalRendererAvailable.Value && Scenario.ExternalRendererEnabled.Value;
            foreach (var toggle in toggles)
            {
                toggle.buttonToggle.SetVisible(toggle.externalRendererJobType == jobTypeAvailableWithoutExternalRenderer || enable);
                toggle.buttonToggle.SetInteractable(enable);
            }

            if (!enable)
                selectedValue.Set(jobTypeAvailableWithoutExternalRenderer);
        }

        [Serializable]
        private struct Toggle
        {
            public ExternalRendererJobType externalRendererJobType;
            public ButtonToggle buttonToggle;
        }
    }
}
