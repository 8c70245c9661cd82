using System;
using System.Collections.Generic;
using IxvoNo.Interfaces;

namespace UnityTools.UnityRuntime.Cache
{
    /// <summary>A value kept for the program, one per type: in memory, and on disk too when it is persistent.</summary>
    public interface ICacheStorage<T>
    {
        bool HasValue { get; }
        T Value { get; set; }
    }

    /// <summary>Hands out one storage per type; a persistent storage reads and writes its value through the local cache.</summary>
    public class CacheManager
    {
        private readonly ILocalCache localCache;
        private readonly Dictionary<Type, object> storages = new Dictionary<Type, object>();

        public CacheManager(ILocalCache localCache)
        {
            this.localCache = localCache;
        }

        public ICacheStorage<T> GetCacheStorage<T>(bool persistent)
        {
            // One storage exists per type. The persistent flag of the first call sticks, and later
            // calls get the same storage whatever they pass.
            if (!storages.TryGetValue(typeof(T), out var storage))
                storages[typeof(T)] = storage = new Storage<T>(persistent ? localCache.Custom : null);
            return (ICacheStorage<T>)storage;
        }

        private class Storage<T> : ICacheStorage<T>
        {
            private readonly ILocalCacheCustom disk;
            /// <summary>
            /// Named from the full type name, for example "cache_System.Int32.json".
            /// </summary>
            private readonly string fileName = "cache_" + typeof(T).FullName + ".json";
            private T value;

            public Storage(ILocalCacheCustom disk)
            {
                this.disk = disk;
                // The file is read only once, here. If the load fails, HasValue stays false.
                if (disk != null && disk.TryLoad(fileName, out T stored))
                {
                    value = stored;
                    HasValue = true;
                }
            }

            public bool HasValue { get; private set; }

            public T Value
            {
                get => value;
                set
                {
                    this.value = value;
                    HasValue = true;
                    // Every set writes to disk, even when the value is unchanged.
                    disk?.Save(fileName, value);
                }
            }
        }
    }
}
