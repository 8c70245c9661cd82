// Stand-in for UnityEngine.Pool: collections are taken from a pool and given back cleared.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>A pooled object handed back to its pool when disposed (with `using`).</summary>
    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T toReturn;
        private readonly Action<T> release;

        internal PooledObject(T value, Action<T> release)
        {
            toReturn = value;
            this.release = release;
        }

        void IDisposable.Dispose() => release(toReturn);
    }

    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly Stack<TCollection> pool = new Stack<TCollection>();

        public static TCollection Get()
        {
            lock (pool) return pool.Count > 0 ? pool.Pop() : new TCollection();
        }

        public static PooledObject<TCollection> Get(out TCollection value) => new PooledObject<TCollection>(value = Get(), Release);

        public static void Release(TCollection toRelease)
        {
            // The collection is cleared before the double-release check, so releasing twice
            // empties the pooled collection and then throws; Unity's ObjectPool runs its check
            // before clearing.
            toRelease.Clear();
            lock (pool)
            {
                if (pool.Contains(toRelease)) throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
                pool.Push(toRelease);
            }
        }
    }
}
