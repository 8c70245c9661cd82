/*
 * Caches one value of T in a single binary file through the caller-supplied converters, holding at
 * most one in-memory copy tagged by CacheType. Save and CacheInMemoryOnly mark the copy Fresh, a
 * disk load marks it FallbackFromDisk, and ClearMemoryCache sets the tag back to None. The
 * destructor runs on each held value that is replaced or cleared.
 */
using System;
using UnityEngine;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;


namespace IxvoNo.LocalCache
{
    public class SmartCacheSingleBinary<T> : ISmartCacheSingle<T>
    {
		private readonly ILocalCacheCustom diskCache;
		private readonly string fileName;
		private readonly Func<T, byte[]> toBin;
		private readonly Func<byte[], T> fromBin;

		Action<T> objectDestructor = x => { };
		CacheType memoryCacheType = CacheType.None;
		T memoryCache = default(T);


        public SmartCacheSingleBinary(ILocalCacheCustom diskCache, string fileName, Func<T, byte[]> toBin, Func<byte[], T> fromBin)
        {
			this.diskCache = diskCache;
			this.fileName = fileName;
			this.toBin = toBin;
			this.fromBin = fromBin;
        }


		public bool TryLoadFromMemory(out T data)
		{
			data = memoryCache;
			// Data is always set from the field, but success is reported only for Fresh; a value
			// loaded from disk counts as a miss here.
			return memoryCacheType == CacheType.Fresh;
		}



		public bool TryLoadFromDisk(out T data)
		{
			switch (memoryCacheType)
			{
				// Any held value, fresh or loaded from disk, is returned without reading the file.
				case CacheType.Fresh: case CacheType.FallbackFromDisk:
					data = memoryCache;
					return true;
				default:
					if (diskCache.TryLoad(fileName, out byte[] body))
					{
						if (memoryCacheType != CacheType.None) objectDestructor(memoryCache);
						data = fromBin(body);
						memoryCache = data;
						memoryCacheType = CacheType.FallbackFromDisk;
						return true;
					}
					data = default(T);
					return false;
			}
		}	



		public bool ExistsOnDisk() => diskCache.Exists(fileName);




		public void CacheInMemoryOnly(T data)
		{
			if (memoryCacheType != CacheType.None) objectDestructor(memoryCache);
			memoryCache = data;
			memoryCacheType = CacheType.Fresh;
		}




		public void Save(T data)
		{
			if (memoryCacheType != CacheType.None) objectDestructor(memoryCache);

			memoryCache = data;
			memoryCacheType = CacheType.Fresh;

			diskCache.Save(fileName, toBin(data));
		}




		public void Edit(Func<T, T> editor)
		{
			// Editing a held value keeps its CacheType; the old value is destroyed after the
			// editor runs and before the new one is saved.
			if (memoryCacheType != CacheType.None)
			{
				var newData = editor(memoryCache);
				objectDestructor(memoryCache);
				memoryCache = newData;
				diskCache.Save(fileName, toBin(memoryCache));
			}
			else if (diskCache.TryLoad(fileName, out byte[] body))
			{
				// With nothing held, the edit goes straight to disk, both copies are destroyed,
				// and the tag stays None.
				var loadData = fromBin(body);
				var newData = editor(loadData);

				diskCache.Save(fileName, toBin(newData));
				objectDestructor(loadData);
				objectDestructor(newData);
			}
		}


		public void SetObjectDestructor(Action<T> destructor) => objectDestructor = destructor;
		
		
		public void ClearMemoryCache() 
		{
			if (memoryCacheType != CacheType.None)
			{
				objectDestructor(memoryCache);
				// Only the tag is reset, so later loads read the file again.
				memoryCacheType = CacheType.None;
			}
		}
    }    
}
