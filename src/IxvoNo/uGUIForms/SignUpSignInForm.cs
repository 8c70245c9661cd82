/*
 * Builds the sign-up and sign-in popup on a one-column layout: a logo, an optional sign-up button,
 * a sign-in link, a language button and a version label. The label either reports clicks or, when
 * a cached test flag is set, reveals a self-test button on the fifth click. The sign-up, sign-in
 * and version controls each get a ServerStatusObjectSwitcher set up with the connecting and
 * test-connection states. The returned promise is already resolved, so callers do not wait for the
 * language list request.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.Core;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using IxvoNo.UI.Controls;
using IxvoNo.Utility;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using System;
using System.Collections.Generic;

namespace IxvoNo.uGUIForms
{
    public class SignUpSignIn : BasePopup<OneColumnPopup>
    {
        public override UILayers myUILayer { get { return UILayers.LoginForms; } }

        public UnityEngine.UI.Button SignInButton { get; private set; }

        public IPromise Initialize(
            Action onVersionNumberClicked,
            Action<ButtonProcessResultCallbacks> onSignUp,
            Action onSignIn,
            Action<ButtonProcessResultCallbacks> onSelectLanguage,
            Action<ButtonProcessResultCallbacks> onStartSelfTest)
        {
            // This is false when no TestTools entry is cached. It is read once, so later cache
            // changes do not affect this form.
            bool startSelfTestOnFiveClicksToVersion =
                Root.Root.LocalCache.Typed.TryLoad(out TestTools testTools) &&
                testTools.startSelfTestOnFiveClicksToVersion;

            // Layout exists only after CreateLayout, so this call must come before any use of
            // Layout.
            CreateLayout();
            Layout.border.enabled = false;
            Layout.background.color = UnityEngine.Color.white;

            InstantiateControl<WelcomeLogo>(Layout.panel.transform)
                .Initialize(
                    Core_old.GetConfiguration().GetWelcomeFormHeaderSprite(),
                    WelcomeLogo.Screens.SignUpSignIn);

            // The sign-up button exists only when the configuration allows sign-up. Otherwise the
            // form offers sign-in alone.
            if (Core_old.GetConfiguration().GetAllowSignUpFlag())
            {
                var signUpButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
                signUpButton.Initialize(onSignUp);
                signUpButton.SetLabel(LocalizationKey._USElectronicSignatureFormSignUpAction7);

                signUpButton.gameObject.AddComponent<ServerStatusObjectSwitcher>()
                    .Init(new List<ConnectionState>
                    {
                        ConnectionState.ConnectingPingingServer,
                        ConnectionState.RunTestConnection
                    }, 0f);
            }

            var signInButton = InstantiateControl<LinkButton>(Layout.panel.transform);
            signInButton.Initialize(onSignIn);
            signInButton.SetLabel(LocalizationKey._USElectronicSignatureFormSignInLabelText2);

            signInButton.gameObject.AddComponent<ServerStatusObjectSwitcher>()
                .Init(new List<ConnectionState>
                {
                    ConnectionState.ConnectingPingingServer,
                    ConnectionState.RunTestConnection
                }, 0f);

            // This exposes the underlying uGUI button of the sign-in link to other code.
            SignInButton = signInButton.button;

            // The language button is added later, and only when the server's project localization
            // lists more than one language.
            Localization.ProjectLocalization.GetFromServer()
                .Done(projLocalization =>
                {
                    if (projLocalization.Localizations.Length > 1)
                    {
                        AddRoundButton<SelectLanguageButton>(Anchor.UpperRight)
                            .Initialize(onSelectLanguage);
                    }
                });

            // The closure captures this counter. Only the click that makes it exactly 5 adds the
            // self-test button, so more clicks add no more buttons.
            int versionLabelHiddenButtonClickCount = 0;
            var textLabel = AddTextLabel(null, anchor: Anchor.LowerRight);
            textLabel.Initialize(() =>
            {
                if (startSelfTestOnFiveClicksToVersion)
                {
                    versionLabelHiddenButtonClickCount++;
                    if (versionLabelHiddenButtonClickCount == 5)
                    {
                        InstantiateControl<CenteredButton>(Layout.panel.transform)
                            .Initialize(LocalizationKey._USSelfTestingFormButton2, onStartSelfTest);
                    }
                }
                else
                {
                    // When the self-test flag is set, this callback is never called.
                    onVersionNumberClicked();
                }
            });

            textLabel.SetLabel(Root.Root.GlobalConfig.appVersion);

            textLabel.gameObject.AddComponent<ServerStatusObjectSwitcher>() // shown signed out, as the form's buttons (the default is the signed-in state)
                .Init(new List<ConnectionState> { ConnectionState.ConnectingPingingServer, ConnectionState.RunTestConnection }, 0f);

            var serverConnectionStateWidget =
                Core.Core.WindowsManager.Overlay.ServerConnectionStateWidgetBottomRight;

            // The bottom-right connection widget is shown with ConnectingPingingServer as its
            // minimum requirement.
            serverConnectionStateWidget.SetVisible(true);
            serverConnectionStateWidget.SetMinimumRequirements(ConnectionState.ConnectingPingingServer);

            return new Deferred().Resolve();
        }
    }
}
