/*
 * Keeps one object per class type, persisted as a JSON file named after the type and mirrored in a
 * dictionary keyed by Type. A load checks memory first, then disk, and puts a disk hit into
 * memory. A save writes disk, then memory. Delete clears both, and Update chains a load, a caller
 * transform and a save.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;



namespace IxvoNo.LocalCache
{
	public class DiskCacheTyped : ILocalCacheTyped
	{		
		private readonly string cacheFolder;
		/// <summary>
		/// Holds at most one entry per type; after a load or save, later loads return this same
		/// instance without touching disk.
		/// </summary>
		private Dictionary<Type, object> memoryCache = new Dictionary<Type, object>();
		

		public DiskCacheTyped(GlobalConfig cfg)
		{
			cacheFolder = Path.Combine(Application.persistentDataPath, cfg.typedCacheFolder, cfg.appVersion);
			if (Directory.Exists(cacheFolder) == false) Directory.CreateDirectory(cacheFolder);
		}




		public bool TryLoad<T>(out T data) where T : class
		{
			if (TryLoadFromMemory(out data)) return true;
			if (DiskIO.TryLoadFromDisk(GetFullPath<T>(), out data))
			{
				SaveToMemory(data);
				return true;
			}
			data = null;
			return false;
		}
        
        
		public void Save<T>(T cacheData) where T : class
		{
			// Disk is written first, so if the write throws, the memory entry keeps its old value.
			DiskIO.SaveToDisk(GetFullPath<T>(), cacheData);
			SaveToMemory(cacheData);
		}
        
        
		public bool Exists<T>() where T : class => DiskIO.Exists(GetFullPath<T>());   
        
        
		public void Update<T>(Func<T, T> updateCommand) where T : class
		{
			// With nothing on disk or in memory, T needs a public parameterless constructor or
			// CreateInstance throws.
			if (TryLoad(out T data) == false) data = Activator.CreateInstance<T>();
			data = updateCommand.Invoke(data);
			Save(data);
		}
        
        
		public void Delete<T>() where T : class
		{
			if (memoryCache.ContainsKey(typeof(T))) memoryCache.Remove(typeof(T));
			DiskIO.DeleteFromDisk(GetFullPath<T>());
		}



		private bool TryLoadFromMemory<T>(out T cacheData) where T : class
		{
			if (memoryCache.TryGetValue(typeof(T), out var cacheFromMemory))
			{
				cacheData = cacheFromMemory as T;
				return true;
			}
			cacheData = null;
			return false;
		}




		private void SaveToMemory<T>(T cacheData) where T : class =>  memoryCache[typeof(T)] = cacheData;
		/// <summary>
		/// For a type Game.Profile, the file is Game.Profile.json in the cache folder.
		/// </summary>
		private string GetFullPath<T>() => Path.Combine(cacheFolder, typeof(T).FullName + ".json");
	}
}
