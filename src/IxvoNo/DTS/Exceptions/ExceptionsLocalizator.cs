// Turns an exception from the server, the data modules or an input check into the key of the message shown to the user.
using System;
using IxvoNo.DTS.Enums;

namespace IxvoNo.DTS.Exceptions
{
    public static class ExceptionsLocalizator
    {
        /// <summary>
        /// Tests the exception's type against each known error in turn and returns the first match.
        /// Because the test uses "is", subclasses get their base's key. Inner exceptions are not
        /// examined, so a wrapping exception such as AggregateException gets the generic key.
        /// </summary>
        public static LocalizationKey ExceptionToText(Exception ex)
        {
            if (ex is DisconnectException)
                return LocalizationKey.ErrorNoServerConnection;
            if (ex is ServerOperationFailedException)
                return LocalizationKey.ErrorServerOperationFailed;
            if (ex is AuthenticationFailureException)
                return LocalizationKey.ErrorAuthenticationFailure;
            if (ex is ErrorEmptyTeamNameException)
                return LocalizationKey.ErrorEmptyTeamName;
            if (ex is ErrorEmptyUserNameException)
                return LocalizationKey.ErrorEmptyUserName;
            if (ex is ErrorEmptyEmailException)
                return LocalizationKey.ErrorEmptyEmail;
            if (ex is ErrorInvalidEmailFormatException)
                return LocalizationKey.ErrorInvalidEmailFormat;
            if (ex is ErrorEmptyUserPasswordException)
                return LocalizationKey.ErrorEmptyUserPassword;
            if (ex is ErrorUserNameOrEmailAlreadyExistsException)
                return LocalizationKey.ErrorUserNameOrEmailAlreadyExists;
            if (ex is ErrorWithEmailSendingException)
                return LocalizationKey.ErrorWithEmailSending;
            // A general file read failure and an image that could not be decoded show the user the
            // same message.
            if (ex is ErrorFileReadFailedException || ex is FailToReadImageException)
                return LocalizationKey.ErrorFileReadFailed;
            if (ex is ErrorFileWriteFailedException)
                return LocalizationKey.ErrorFileWriteFailed;
            if (ex is ErrorProxyConnectionException)
                return LocalizationKey.ErrorProxyConnection;
            if (ex is ErrorServerDnsResolveException)
                return LocalizationKey.ErrorServerDnsResolve;

            // Every other exception ends here, NotFoundException and AlreadyExistsException
            // included, and so does a null argument.
            return LocalizationKey.S_InternalError;
        }
    }
}
