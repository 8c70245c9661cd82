using System.Text;
using System.Text.RegularExpressions;

namespace IxvoNo.Common.Extensions
{
    public static class StringExtensions
    {
        // something@domain.tld: no spaces, one '@', a dot in the domain
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        /// <summary>
        /// Throws ArgumentNullException on null, whereas ClearEOL passes null through.
        /// </summary>
        public static byte[] ToBytes(this string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>The text the bytes hold in UTF-8 (the reverse of ToBytes).</summary>
        public static string FromBytes(this byte[] bytes) => Encoding.UTF8.GetString(bytes);

        /// <summary>There is a value: the text is not null, empty or only whitespace.</summary>
        public static bool IsNonEmptyValue(this string text) => !string.IsNullOrWhiteSpace(text);

        public static bool IsValidEmail(this string text) => text != null && EmailPattern.IsMatch(text.Trim());

        /// <summary>The text without its line breaks (CR and LF).</summary>
        public static string ClearEOL(this string text) => text?.Replace("\r", string.Empty).Replace("\n", string.Empty);
    }
}
