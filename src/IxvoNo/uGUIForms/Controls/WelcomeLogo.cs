/*
 * A read-only, borderless logo image for the welcome screens, whose width depends on which screen
 * shows it.
 */
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Utility;
using TMPro;
using UnityEngine.UI;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms.Controls
{
    public class WelcomeLogo : BaseImage
    {
        public enum Screens
        {
            Login, SignUpSignIn, SignUp
        }
        public void Initialize(Sprite sprite, Screens currentScreen)
        {
            // Passes no click action to the base Initialize, then applies the screen-specific
            // setup.
            Initialize(sprite, null);

            Initialize(currentScreen);
        }

        private void Initialize(Screens currentScreen)
        {
            SetEditable(false);
            SetBorder(false);
            
            switch (currentScreen)
            {
                case Screens.Login:
                    // Only the width changes, taken per screen from Data.Defaults; the container's
                    // height stays as it was.
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeLogin,
                        imageContainer.sizeDelta.y);
                    break;
                case Screens.SignUpSignIn:
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeSignUpSignIn,
                        imageContainer.sizeDelta.y);
                    break;
                case Screens.SignUp:
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeSignUp,
                        imageContainer.sizeDelta.y);
                    break;
            }
        }
    }
}
