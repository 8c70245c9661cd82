using System.IO;
using UnityEngine;

namespace IxvoNo.Common
{
    /// <summary>A file's body in memory with its name, and the full path it came from when it came from disk.</summary>
    public class FileWrapper
    {
        /// <summary>
        /// FullPath is null for wrappers made from a file name or a texture.
        /// </summary>
        public string FullPath { get; private set; }
        public string FileName { get; private set; }
        public byte[] Body { get; private set; }
        /// <summary>
        /// Decoded as UTF-8 on every read; a null Body gives null instead of throwing.
        /// </summary>
        public string BodyAsText => Body == null ? null : System.Text.Encoding.UTF8.GetString(Body);

        public static FileWrapper FromFullPath(string fullPath, byte[] body) =>
            new FileWrapper { FullPath = fullPath, FileName = Path.GetFileName(fullPath), Body = body };

        public static FileWrapper FromFileName(string fileName, byte[] body) =>
            new FileWrapper { FileName = fileName, Body = body };

        public static FileWrapper FromTexturePNG(string fileName, Texture2D texture) =>
            FromFileName(fileName, texture.EncodeToPNG());

        /// <summary>The texture encoded in the given format; quality counts for JPEG only.</summary>
        public static FileWrapper FromTexture(string fileName, Texture2D texture, ImageFormat format, int quality) =>
            format == ImageFormat.JPG ? FromFileName(fileName, texture.EncodeToJPG(quality)) : FromTexturePNG(fileName, texture);
    }
}
