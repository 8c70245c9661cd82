/*
 * A cache of T values keyed by string id, with memory and disk tiers. Loading from each tier is
 * tried separately and reports success through its bool. CacheInMemoryOnly bypasses the disk, and
 * Edit takes a function from the current value to a new one.
 */
using System;

namespace IxvoNo.Interfaces
{
    public interface ISmartCacheMulti<T>
    {
        bool TryLoadFromMemory(string id, out T data);
        bool TryLoadFromDisk(string id, out T data);
        bool ExistsOnDisk(string id);
        void CacheInMemoryOnly(string id, T data);
        void Save(string id, T data);
        void Edit(string id, Func<T, T> editor);
        void Delete(string id);

        void SetObjectDestructor(Action<T> destructor);
        void ClearMemoryCache();
    }
}
