using System;

namespace IxvoNo.DTS.Exceptions
{
    /// <summary>The server could not be reached, or the connection was lost before the answer came.</summary>
    public class DisconnectException : Exception
    {
        /// <summary>
        /// The localizator shows ErrorNoServerConnection for this type, whatever the message says.
        /// </summary>
        public DisconnectException() : base("no connection to the server") { }
        public DisconnectException(string message) : base(message) { }
    }
}
