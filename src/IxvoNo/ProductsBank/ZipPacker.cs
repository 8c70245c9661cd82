// Unpacks a downloaded zip archive (a bundles group) into a folder, replacing the files it already holds.
using System;
using System.IO;
using System.IO.Compression;
using IxvoNo.Common.Promises;

namespace IxvoNo.ProductsBank {
    public static class ZipPacker {
        public static IPromise Unpack(string archiveFilePath, string destinationFolder) {
            try {
                Directory.CreateDirectory(destinationFolder);
                // The true flag overwrites files already in the folder; any failure, including a
                // missing archive, comes back as a rejected promise rather than a throw.
                ZipFile.ExtractToDirectory(archiveFilePath, destinationFolder, true);
                return Deferred.Resolved();
            } catch (Exception ex) {
                return Deferred.Rejected(new IOException("can't unpack archive: " + archiveFilePath, ex));
            }
        }
    }
}
