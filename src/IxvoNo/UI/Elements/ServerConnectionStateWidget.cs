/*
 * Shows a connection status panel when the server connection falls below a required minimum state.
 * On the first SetVisible or SetMinimumRequirements call it subscribes to the scenario's
 * connection state. From then on, each change updates a localized status text, the panel's
 * visibility and a busy animation. A reconnect button retries the connection only when the state
 * is Lost.
 */
using System;
using IxvoNo.FenleLin.UI;
using static IxvoNo.Interfaces.IWindowsOverlay;
using IxvoNo.DTS.Enums;
using UnityEngine;
using TMPro;
using UnityTools.Runtime.Promises;
using UnityTools.Runtime.StatefulEvent;
using UnityTools.UnityRuntime.UI.Element;
using ElementBase = IxvoNo.FenleLin.UI.ElementBase;

namespace IxvoNo.UI.Elements
{
    public class ServerConnectionStateWidget : ElementBase, IServerConnectionStateWidget
    {
        [SerializeField]
        private ElementBase widgetViewRoot;
        [SerializeField]
        private GameObject busyAnimationRoot;
        [SerializeField]
        private ButtonSimple reconnectButton;
        [SerializeField]
        private TMP_Text connectionStateText;
        /// <summary>
        /// Defaults to Connected, so any state that compares below Connected shows the panel until
        /// SetMinimumRequirements changes the minimum.
        /// </summary>
        private ConnectionState minimumRequirements = ConnectionState.Connected;
        private IStatefulEvent<ConnectionState> serverConnectionState;

        protected override void Awake()
        {
            base.Awake();
            reconnectButton.OnClick += OnReconnectButtonClick;
        }

        private void OnDestroy()
        {
            if (serverConnectionState != null)
            {
                serverConnectionState.OnValueChanged -= OnConnectionStateChanged;
                serverConnectionState = null;
            }
        }

        public override IPromise SetVisible(bool visible)
        {
            Initialize();
            UpdateState();
            return base.SetVisible(visible);
        }

        private void Initialize()
        {
            // Subscribes only once; later calls just return.
            if (serverConnectionState != null)
                return;
            serverConnectionState = Scenario.GetConnectionState();
            serverConnectionState.OnValueChanged += OnConnectionStateChanged;
        }

        public void SetMinimumRequirements(ConnectionState minimumRequirements)
        {
            this.minimumRequirements = minimumRequirements;
            Initialize();
            UpdateState();
        }

        private void OnReconnectButtonClick()
        {
            if (serverConnectionState.Value == ConnectionState.Lost)
                Scenario.TryConnectToServer();
        }

        private void UpdateState() => OnConnectionStateChanged(serverConnectionState.Value);

        private void OnConnectionStateChanged(DTS.Enums.ConnectionState state)
        {
            // Unknown states are reported through the scenario's exception handler and fall back
            // to the Empty localization key instead of throwing.
            var localizationKey = state switch
            {
                ConnectionState.Lost => LocalizationKey.Connection_Lost,
                ConnectionState.Establishing => LocalizationKey.Connection_Establishing,
                ConnectionState.Establishing2FA => LocalizationKey.Connection_Establishing2fa,
                ConnectionState.Connected => LocalizationKey.Connection_Connected,
                ConnectionState.Minimal => LocalizationKey.Connection_Stable,
                _ => OnNotSupportedState()
            };
            connectionStateText.text = Scenario.GetLocalization(localizationKey).Value;
            // Compares the enum's underlying values, so the declared order of the ConnectionState
            // members decides which states fall short of the minimum.
            var needToShowServerConnectionWidget = state < minimumRequirements;
            // The busy animation shows for any shown state other than Lost. Example: with minimum
            // Connected, a Lost state that compares below it shows the panel with the animation
            // off, leaving reconnection to the button.
            var lastAttemptToReconnect = needToShowServerConnectionWidget && state != ConnectionState.Lost;
            busyAnimationRoot.SetActive(lastAttemptToReconnect);
            widgetViewRoot.SetVisible(needToShowServerConnectionWidget);
        }

        private LocalizationKey OnNotSupportedState()
        {
            Scenario.HandleException(new NotSupportedException());
            return LocalizationKey.Empty;
        }
    }
}
