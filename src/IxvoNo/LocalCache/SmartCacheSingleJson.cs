/*
 * Caches one value of T in a single JSON file, holding at most one in-memory copy tagged by
 * CacheType. Save and CacheInMemoryOnly mark the copy Fresh, a disk load marks it
 * FallbackFromDisk, and ClearMemoryCache sets the tag back to None. The destructor, a no-op until
 * set, runs on each held value that is replaced or cleared.
 */
using System;
using UnityEngine;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;


namespace IxvoNo.LocalCache
{
    public class SmartCacheSingleJson<T> : ISmartCacheSingle<T>
    {
		private readonly ILocalCacheCustom diskCache;
		private readonly string fileName;
		
		Action<T> objectDestructor = x => { };
		CacheType memoryCacheType = CacheType.None;
		T memoryCache = default(T);


        public SmartCacheSingleJson(ILocalCacheCustom diskCache, string fileName)
        {
			this.diskCache = diskCache;
			this.fileName = fileName;
        }


		public bool TryLoadFromMemory(out T data)
		{
			data = memoryCache;
			// Success is reported only for Fresh, even though data is always filled from the
			// field.
			return memoryCacheType == CacheType.Fresh;
		}



		public bool TryLoadFromDisk(out T data)
		{
			switch (memoryCacheType)
			{
				// Any held copy is returned without touching disk, so the file is read at most
				// once until ClearMemoryCache.
				case CacheType.Fresh: case CacheType.FallbackFromDisk:
					data = memoryCache;
					return true;
				default:
					var result = diskCache.TryLoad(fileName, out data);
					if (result)
					{
						if (memoryCacheType != CacheType.None) objectDestructor(memoryCache);
						memoryCache = data;
						memoryCacheType = CacheType.FallbackFromDisk;
					}
					return result;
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

			// Memory is updated before the disk write, so a failed write leaves a Fresh copy that
			// the file lacks.
			diskCache.Save(fileName, data);
		}




		public void Edit(Func<T, T> editor)
		{
			if (memoryCacheType != CacheType.None)
			{
				var newData = editor(memoryCache);
				objectDestructor(memoryCache);
				memoryCache = newData;
				diskCache.Save(fileName, newData);
			}
			else if (diskCache.TryLoad(fileName, out T data))
			{
				// With nothing held, the loaded and edited values are both destroyed after saving,
				// leaving memory empty.
				var newData = editor(data);
				diskCache.Save(fileName, newData);
				objectDestructor(data);
				objectDestructor(newData);
			}
		}


		public void SetObjectDestructor(Action<T> destructor) => objectDestructor = destructor;
		
		
		public void ClearMemoryCache() 
		{
			if (memoryCacheType != CacheType.None)
			{
				objectDestructor(memoryCache);
				memoryCacheType = CacheType.None;
			}
		}
    }    
}
