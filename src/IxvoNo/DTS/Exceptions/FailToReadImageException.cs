using System;

namespace IxvoNo.DTS.Exceptions
{
    /// <summary>An image file that could not be decoded, with its path and body.</summary>
    public class FailToReadImageException : Exception
    {
        public readonly string path;
        /// <summary>
        /// The undecoded bytes are kept for whoever catches this.
        /// </summary>
        public readonly byte[] body;

        /// <summary>
        /// The localizator maps this to ErrorFileReadFailed, the same key as
        /// ErrorFileReadFailedException.
        /// </summary>
        public FailToReadImageException(string path, byte[] body, Exception innerException)
            : base("can't read image: " + path, innerException)
        {
            this.path = path;
            this.body = body;
        }
    }
}
