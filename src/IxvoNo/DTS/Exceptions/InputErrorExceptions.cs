/*
 * Parameterless exceptions, one per input or resource error, each with a fixed English message.
 * ExceptionsLocalizator maps each one to its own localization key, so the user is shown a
 * translated text rather than this message.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    /// <summary>Errors that the server reports about what the user entered or about the server's own resources.</summary>
    public class ErrorEmptyTeamNameException : Exception
    {
        public ErrorEmptyTeamNameException() : base("the team name is empty") { }
    }

    public class ErrorEmptyUserNameException : Exception
    {
        public ErrorEmptyUserNameException() : base("the user name is empty") { }
    }

    public class ErrorEmptyEmailException : Exception
    {
        public ErrorEmptyEmailException() : base("the e-mail is empty") { }
    }

    public class ErrorInvalidEmailFormatException : Exception
    {
        public ErrorInvalidEmailFormatException() : base("the e-mail is not valid") { }
    }

    public class ErrorEmptyUserPasswordException : Exception
    {
        public ErrorEmptyUserPasswordException() : base("the password is empty") { }
    }

    public class ErrorFileWriteFailedException : Exception
    {
        public ErrorFileWriteFailedException() : base("the file could not be written") { }
    }

    /// <summary>
    /// ExceptionsLocalizator gives this the same key as FailToReadImageException.
    /// </summary>
    public class ErrorFileReadFailedException : Exception
    {
        public ErrorFileReadFailedException() : base("the file could not be read") { }
    }

    /// <summary>
    /// One exception covers both a taken user name and a taken e-mail, so its message cannot tell
    /// which of the two it was.
    /// </summary>
    public class ErrorUserNameOrEmailAlreadyExistsException : Exception
    {
        public ErrorUserNameOrEmailAlreadyExistsException() : base("the user name or e-mail already exists") { }
    }

    public class ErrorWithEmailSendingException : Exception
    {
        public ErrorWithEmailSendingException() : base("the e-mail could not be sent") { }
    }

    /// <summary>
    /// Kept apart from DisconnectException, so the user sees a proxy message instead of the general
    /// no-connection one.
    /// </summary>
    public class ErrorProxyConnectionException : Exception
    {
        public ErrorProxyConnectionException() : base("the proxy could not be reached") { }
    }

    /// <summary>
    /// Kept apart from DisconnectException, so the user sees a name-resolution message instead of
    /// the general no-connection one.
    /// </summary>
    public class ErrorServerDnsResolveException : Exception
    {
        public ErrorServerDnsResolveException() : base("the server's name could not be resolved") { }
    }
}
