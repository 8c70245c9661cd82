/*
 * The single-entry counterpart of ISmartCacheMulti<T>. It offers the same memory and disk
 * operations without an id, and it has no Delete.
 */
using System;

namespace IxvoNo.Interfaces
{
    public interface ISmartCacheSingle<T>
    {
        bool TryLoadFromMemory(out T data);
        bool TryLoadFromDisk(out T data);
        bool ExistsOnDisk();
        void CacheInMemoryOnly(T data);
        void Save(T data);
        void Edit(Func<T, T> editor);

        void SetObjectDestructor(Action<T> destructor);
        void ClearMemoryCache();
    }
}
