using System.Text;

namespace IxvoNo.Common.Extensions
{
    public static class StringExtensions
    {
        public static byte[] ToBytes(this string text) => Encoding.UTF8.GetBytes(text);
    }
}
