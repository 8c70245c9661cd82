/*
 * A serializable string map kept as a list of pairs and searched one pair at a time. Set deletes
 * every entry with the key before appending, so keys stay unique as long as only Set adds them;
 * TryGet returns the first match. All methods use values directly, so a default instance with a
 * null list fails, while Empty supplies a new list.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct KeyValuePairs
    {
        [Serializable]
        public struct Pair
        {
            public string key;
            public string value;

            public Pair(string key, string value)
            {
                this.key = key;
                this.value = value;
            }
        }


        public List<Pair> values;

        /// <summary>
        /// Keys are compared with ordinal string equality; on a miss, value is set to null.
        /// </summary>
        public bool TryGet(string key, out string value)
        {
            foreach (var pair in values)
            {
                if (pair.key == key)
                {
                    value = pair.value;
                    return true;
                }
            }

            value = null;
            return false;
        }
        public string GetValueOrDefault(string key, string defaultValue)
        {
            string value;
            if (TryGet(key, out value))
            {
                return value;
            }
            return defaultValue;
        }
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet visited; every matching
        /// entry is removed.
        /// </summary>
        public void Delete(string key)
        {
            for (int i = values.Count - 1; i >= 0; --i)
            {
                if (values[i].key == key)
                {
                    values.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Removing first means an existing key moves to the end of the list with its new value.
        /// </summary>
        public void Set(string key, string value)
        {
            Delete(key);

            var pair = new Pair(key, value);
            values.Add(pair);
        }
        /// <summary>
        /// Builds a new list on each call, so instances never share storage.
        /// </summary>
        public static KeyValuePairs Empty
        {
            get
            {
                return new KeyValuePairs()
                {
                    values = new List<Pair>()
                };
            }
        }
    }
}
