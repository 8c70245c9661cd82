// Stand-in for the products bank's bundle host: the server builds its bundle packs at its start from plain files, so
// that no binary data is kept. Bundles/<pack>/<bundle>/ holds one bundle's files: each folder is packed into a bundle
// in the Unity stand-in's AssetBundle form (a zip of asset files) and served in the pack's one group "bundles", as
// <pack>/WebGL/bundles/<bundle> with a <bundle>.manifest beside it, and all together as the group's archive
// <pack>/WebGL/bundles.zip; a thumbnail, Bundles/<pack>/thumbnails/<bundle>.png.txt, names its colour ("#RRGGBB") and
// becomes a 64x64 PNG image <bundle>.png in the thumbnails bundle. The pack's BundlesPackMetaData.json lists every
// bundle with its thumbnail's path and the MD5 of the bytes served.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using UnityEngine;

namespace IxvoNo.Server
{
    public static class BundlePacks
    {
        private const string Platform = "WebGL", Group = "bundles", Thumbnails = "thumbnails", ThumbnailSuffix = ".png.txt";

        [Serializable]
        private class BundleInfo
        {
            public string BundleID;
            public string ThumbnailPath;
            public string GroupName;
            public byte[] md5;
        }

        [Serializable]
        private class PackMetaData
        {
            public List<BundleInfo> _allBundles = new List<BundleInfo>();
        }

        /// <summary>Builds each pack under the folder into the served files.</summary>
        public static void Build(string folder, Dictionary<string, byte[]> files)
        {
            if (!Directory.Exists(folder)) return;
            foreach (var pack in Directory.GetDirectories(folder))
            {
                var prefix = $"{Path.GetFileName(pack)}/{Platform}/";
                var metaData = new PackMetaData();
                var thumbnails = Path.Combine(pack, Thumbnails);
                var groupFiles = new Dictionary<string, byte[]>();
                foreach (var bundle in Directory.GetDirectories(pack))
                {
                    var bundleId = Path.GetFileName(bundle).ToLowerInvariant();
                    var body = Pack(bundle);
                    groupFiles[bundleId] = body;
                    groupFiles[bundleId + ".manifest"] = System.Text.Encoding.UTF8.GetBytes("ManifestFileVersion: 0\nAssets: []\n");
                    metaData._allBundles.Add(new BundleInfo
                    {
                        BundleID = bundleId,
                        ThumbnailPath = File.Exists(Path.Combine(thumbnails, bundleId + ThumbnailSuffix)) ? bundleId + ".png" : "",
                        GroupName = Group,
                        md5 = MD5.HashData(body)
                    });
                }
                foreach (var file in groupFiles) files[$"{prefix}{Group}/{file.Key}"] = file.Value;
                files[$"{prefix}{Group}.zip"] = Zip(groupFiles);
                files[prefix + "BundlesPackMetaData.json"] = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(metaData));
            }
        }

        private static byte[] Pack(string bundle)
        {
            var entries = new Dictionary<string, byte[]>();
            foreach (var file in Directory.GetFiles(bundle, "*", SearchOption.AllDirectories))
            {
                var path = Path.GetRelativePath(bundle, file).Replace('\\', '/');
                if (path.EndsWith(ThumbnailSuffix)) entries[path.Substring(0, path.Length - ".txt".Length)] = Thumbnail(File.ReadAllText(file).Trim());
                else entries[path] = File.ReadAllBytes(file);
            }
            return Zip(entries);
        }

        private static byte[] Zip(Dictionary<string, byte[]> entries)
        {
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                    foreach (var file in entries)
                        using (var entry = archive.CreateEntry(file.Key).Open()) entry.Write(file.Value, 0, file.Value.Length);
                return memory.ToArray();
            }
        }

        /// <summary>A plain image of the colour ("#RRGGBB").</summary>
        private static byte[] Thumbnail(string colour)
        {
            var rgb = Convert.FromHexString(colour.TrimStart('#'));
            var texture = new Texture2D(64, 64);
            var pixels = new Color32[64 * 64];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(rgb[0], rgb[1], rgb[2], 255);
            texture.SetPixels32(pixels);
            return texture.EncodeToPNG();
        }
    }
}
