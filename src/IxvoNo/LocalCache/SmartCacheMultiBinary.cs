/*
 * Caches many values of T keyed by string id. Each value is stored as a binary file whose name
 * comes from formatting the pattern with the id, and is converted through the caller-supplied
 * toBin and fromBin. A dictionary holds loaded or saved values, and the configurable destructor
 * runs on each value that is replaced in or removed from it. All disk access goes through the
 * shared custom cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IxvoNo.Interfaces;


namespace IxvoNo.LocalCache
{
    public class SmartCacheMultiBinary<T> : ISmartCacheMulti<T>
    {
		private readonly ILocalCacheCustom diskCache;
		private readonly string fileNamePattern;
		private readonly Func<T, byte[]> toBin;
		private readonly Func<byte[], T> fromBin;

		/// <summary>
		/// Does nothing until SetObjectDestructor replaces it.
		/// </summary>
		private Action<T> objectDestructor = x => { };
		private Dictionary<string, T> memoryCache = new Dictionary<string, T>();


        public SmartCacheMultiBinary(ILocalCacheCustom diskCache, string fileNamePattern, Func<T, byte[]> toBin, Func<byte[], T> fromBin)
        {
			this.diskCache = diskCache;
			this.fileNamePattern = fileNamePattern;
			this.toBin = toBin;
			this.fromBin = fromBin;
        }


		public bool TryLoadFromMemory(string id, out T data) => memoryCache.TryGetValue(id, out data);
		public bool TryLoadFromDisk(string id, out T data)
		{
			if (TryLoadFromMemory(id, out data)) return true;

			// With the pattern "chunk_{0}.bin" and the id "7", the file read is chunk_7.bin.
			var fullName = String.Format(fileNamePattern, id);
			if (diskCache.TryLoad(fullName, out byte[] body))
			{
				if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);

				data = fromBin(body);
				memoryCache[id] = data;
				return true;
			}

			data = default(T);
			return false;
		}	
			



		public bool ExistsOnDisk(string id)	=> diskCache.Exists(String.Format(fileNamePattern, id));




		/// <summary>
		/// Replaces the memory entry without writing disk, so the value survives only until
		/// ClearMemoryCache or Delete.
		/// </summary>
		public void CacheInMemoryOnly(string id, T data)
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);
			memoryCache[id] = data;			
		}




		public void Save(string id, T data)
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);
			memoryCache[id] = data;

			var fullName = String.Format(fileNamePattern, id);
			diskCache.Save(fullName, toBin(data));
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
				diskCache.Save(fullName, toBin(newData));
				objectDestructor(data);
			}
			else if (diskCache.TryLoad(fullName, out byte[] body))
			{
				// An uncached value is read, edited and saved without entering memory, so both the
				// loaded and the edited values are destroyed; if no file exists, nothing happens.
				data =  fromBin(body);
				var newData = editor(data);

				diskCache.Save(fullName, toBin(newData));
				objectDestructor(data);
				objectDestructor(newData);
			} 
		}




		public void Delete(string id) 
		{
			if (memoryCache.ContainsKey(id)) objectDestructor(memoryCache[id]);

			memoryCache.Remove(id);

			var fullName = String.Format(fileNamePattern, id);
			diskCache.Delete(fullName);
		}


		public void SetObjectDestructor(Action<T> destructor) => objectDestructor = destructor;

		public void ClearMemoryCache() 
		{
			// Every held value is destroyed before the dictionary is emptied; disk files stay.
			foreach (var cache in memoryCache.Values) objectDestructor(cache);
			memoryCache.Clear();
		}
    }
}
