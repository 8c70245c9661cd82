/*
 * Stores named files, either JSON-serialized objects or raw bytes, in one folder under the
 * persistent data path, and passes every read, write, existence check and delete to DiskIO with
 * the full path. The constructor builds the folder path and creates the directory if it is absent,
 * so every later call relies on it having run.
 */
using UnityEngine;
using System.IO;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;


namespace IxvoNo.LocalCache
{
    public class DiskCacheCustom : ILocalCacheCustom
    {
        private readonly string cacheFolder;
        

		public DiskCacheCustom(GlobalConfig cfg)
		{
			// The folder is persistentDataPath/appVersion/customCacheFolder; the typed cache puts
			// these two parts in the opposite order.
			cacheFolder = Path.Combine(Application.persistentDataPath, cfg.appVersion, cfg.customCacheFolder);
			if (Directory.Exists(cacheFolder) == false) Directory.CreateDirectory(cacheFolder);
		}


		public bool TryLoad<T>(string fileName, out T data) => DiskIO.TryLoadFromDisk(GetFullPath(fileName), out data);
		public bool TryLoad(string fileName, out byte[] data) => DiskIO.TryLoadFromDiskBinary(GetFullPath(fileName), out data);
		public void Save<T>(string fileName, T data) => DiskIO.SaveToDisk(GetFullPath(fileName), data); 
		public void Save(string fileName, byte[] data) => DiskIO.SaveToDiskBinary(GetFullPath(fileName), data); 
		public bool Exists(string fileName) => DiskIO.Exists(GetFullPath(fileName));    
		public void Delete(string fileName) => DiskIO.DeleteFromDisk(GetFullPath(fileName));




		/// <summary>
		/// A null file name becomes empty, so the path resolves to the cache folder itself.
		/// </summary>
		private string GetFullPath(string fileName) => Path.Combine(cacheFolder, fileName ?? "");

	}
}
