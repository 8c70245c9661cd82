/*
 * Maps server error codes to the localization key of the message the user sees. Several codes
 * share one key, and a code with no case gets an empty key.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;
using UnityEngine;
namespace IxvoNo.Network
{
    public static class ServerErrorToLocalizableKey
    {
        /// <summary>
        /// Used as an extension, error.ToTextString(). Despite the name it returns a
        /// LocalizationKey rather than text, so turning the key into text happens elsewhere.
        /// </summary>
        public static LocalizationKey ToTextString(this ServerError errorCode)
        {
            switch (errorCode)
            {
                // None gets the generic network error key rather than EmptyValue.
                case ServerError.None:
                    return LocalizationKey.NetworkErrorMessage;
                // DatabaseError, WrongUserName, MaxLoginAttemptsReached and UserBanned all return
                // this same contact-support key.
                case ServerError.DatabaseError:
                    return LocalizationKey.NetworkErrorMessageTryContactingSupport;
                case ServerError.WrongUserName:
                    return LocalizationKey.NetworkErrorMessageTryContactingSupport;
                case ServerError.MaxLoginAttemptsReached:
                    return LocalizationKey.NetworkErrorMessageTryContactingSupport;
                case ServerError.UserAlreadyExists:
                    return LocalizationKey.NetworkErrorMessageTryAgainLater;
                // UserNotFound, UserNameBanned and EmailBanned share this key, and WrongSignature
                // and PasswordRequirementsNotMet share the login-again key.
                case ServerError.UserNotFound:
                    return LocalizationKey.NetworkErrorMessageTryEnteringEmailAgain;
                case ServerError.UserNameIsAlreadyTaken:
                    return LocalizationKey.NetworkErrorMessageTryEnteringOtherName;
                case ServerError.WrongSignature:
                    return LocalizationKey.NetworkErrorMessageTryingLoginAgain;
                case ServerError.UserNameBanned:
                    return LocalizationKey.NetworkErrorMessageTryEnteringEmailAgain;
                case ServerError.EmailBanned:
                    return LocalizationKey.NetworkErrorMessageTryEnteringEmailAgain;
                case ServerError.UserBanned:
                    return LocalizationKey.NetworkErrorMessageTryContactingSupport;
                case ServerError.NotAllArgumentsPassed:
                    return LocalizationKey.NetworkErrorMessageTryEnteringOtherEmail;
                case ServerError.SessionNotFound:
                    return LocalizationKey.NetworkErrorMessageSessionNotFound;
                case ServerError.SessionExpired:
                    return LocalizationKey.NetworkErrorMessageSessionExpired;
                case ServerError.PasswordWrong:
                    return LocalizationKey.NetworkErrorMessageTryEnteringPasswordAgain;
                case ServerError.NoPermission:
                    return LocalizationKey.NetworkErrorMessageNoPermission;
                // The only case whose key is outside the NetworkErrorMessage family.
                case ServerError.ShortPassword:
                    return LocalizationKey.PasswordsIsTooShort;
                case ServerError.PasswordRequirementsNotMet:
                    return LocalizationKey.NetworkErrorMessageTryingLoginAgain;
                case ServerError.Banned:
                    return LocalizationKey.NetworkErrorMessageBanned;
                case ServerError.SocialTokenInvalid:
                    return LocalizationKey.NetworkErrorMessageTryAgainLater;
                case ServerError.RefreshTokenExpired:
                    return LocalizationKey.NetworkErrorMessageTryEnteringOtherPassword;
                case ServerError.FacebookTokenIsNotValid:
                    return LocalizationKey.NetworkErrorMessageTryLoginAgainWithFacebook;
                case ServerError.GoogleTokenIsNotValid:
                    return LocalizationKey.NetworkErrorMessageTryLoginAgainWithGoogle;
                // A value with no case, such as an integer cast outside the enum, returns
                // EmptyValue instead of throwing.
                default:
                    return LocalizationKey.EmptyValue;
            }
        }
    }
}
