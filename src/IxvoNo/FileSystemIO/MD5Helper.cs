/*
 * Computes a file's MD5 digest by streaming it from disk, returning the 16-byte hash and disposing
 * both the hasher and the stream.
 */
using System.IO;

namespace IxvoNo.FileSystemIO
{
    public static class MD5Helper
    {
        public static byte[] ComputeHash(string filePath)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }
    }
}
