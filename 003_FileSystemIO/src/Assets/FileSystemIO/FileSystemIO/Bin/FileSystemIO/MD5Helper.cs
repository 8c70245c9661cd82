using System.IO;

namespace IxvoNo.FileSystemIO
{
    public static class MD5Helper
    {
        public static byte[] ComputeHash(string filePath)
        {
            using (var sha1 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return sha1.ComputeHash(stream);
                }
            }
        }
    }
}
