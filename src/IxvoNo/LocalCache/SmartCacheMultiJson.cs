/*
 * Caches many values of T keyed by string id. Each value is a JSON file named by formatting the
 * pattern with the id, and is read and written through the shared custom cache. A dictionary holds
 * values that were loaded, saved or cached in memory only. The destructor, a no-op until set, runs
 * whenever a held value is replaced or removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IxvoNo.Interfaces;


namespace IxvoNo.LocalCache
{
    public class SmartCacheMultiJson<T> : ISmartCacheMulti<T>
    {
		private readonly ILocalCacheCustom diskCache;
		private readonly string fileNamePattern;

		private Action<T> objectDestructor = x => { };
		private Dictionary<string, T> memoryCache = new Dictionary<string, T>();




        public SmartCacheMultiJson(ILocalCacheCustom diskCache, string fileNamePattern)
        {
			this.diskCache = diskCache;
			this.fileNamePattern = fileNamePattern;
        }



		public bool TryLoadFromMemory(string id, out T data) => memoryCache.TryGetValue(id, out data);



		public bool TryLoadFromDisk(string id, out T data)
		{
			if (TryLoadFromMemory(id, out data)) return true;

			// With the pattern "item_{0}.json" and the id "a1", the file read is item_a1.json; a
			// hit is then kept in memory.
			var fullName = String.Format(fileNamePattern, id);
			var result = diskCache.TryLoad<T>(fullName, out data);
			if (result)
			{
				if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);
				memoryCache[id] = data;
			}
			return result;
		}	




		public bool ExistsOnDisk(string id)	=> diskCache.Exists(String.Format(fileNamePattern, id));




		public void CacheInMemoryOnly(string id, T data)
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);
			memoryCache[id] = data;			
		}




		/// <summary>
		/// The old value is destroyed and memory updated before disk is written, so a failed write
		/// leaves memory ahead of disk.
		/// </summary>
		public void Save(string id, T data)
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);
			memoryCache[id] = data;

			var fullName = String.Format(fileNamePattern, id);
			diskCache.Save(fullName, data);
		}




		public void Edit(string id, Func<T, T> editor)
		{
			var fullName = String.Format(fileNamePattern, id);

			// A cached value is edited, replaced in memory and saved, and only then is the old
			// value destroyed.
			if (memoryCache.TryGetValue(id, out var data))
			{
				var newData = editor(data);

				memoryCache[id] = newData;
				diskCache.Save(fullName, newData);
				objectDestructor(data);
			}
			else if (diskCache.TryLoad(fullName, out data))
			{
				// An uncached value is edited and saved straight to disk; it never enters memory,
				// so both copies are destroyed.
				var newData = editor(data);

				diskCache.Save(fullName, newData);
				objectDestructor(data);
				objectDestructor(newData);
			} 
		}




		public void Delete(string id) 
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);

			// Remove is a no-op for an unknown id; the file delete still runs.
			memoryCache.Remove(id);

			var fullName = String.Format(fileNamePattern, id);
			diskCache.Delete(fullName);
		}


		public void SetObjectDestructor(Action<T> destructor) => objectDestructor = destructor;

		public void ClearMemoryCache() 
		{
			foreach (var cache in memoryCache.Values) objectDestructor(cache);
			memoryCache.Clear();
		}
    }
}
