/*
 * Exceptions for server answers. ServerOperationFailedException and AuthenticationFailureException
 * have their own user message; AlreadyExistsException falls back to the generic internal error.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class AlreadyExistsException : Exception
    {
        public AlreadyExistsException() : base("already exists") { }
    }

    public class ServerOperationFailedException : Exception
    {
        public ServerOperationFailedException() : base("the server could not complete the operation") { }
    }

    public class AuthenticationFailureException : Exception
    {
        public AuthenticationFailureException(string message) : base(message) { }
    }
}
