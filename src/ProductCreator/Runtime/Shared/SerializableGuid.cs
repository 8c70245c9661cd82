/*
 * Wraps a Guid in a string field that Unity can serialize, then parses it lazily and caches the
 * result in a non-serialized field. Equality, hashing and ordering all go through TryGetGuid. Two
 * instances therefore match only when both strings parse to the same Guid, and an unparseable
 * value equals nothing, not even itself. Conversions from a Guid or a string build instances with
 * the cache already filled.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Shared
{
    [Serializable]
    public class SerializableGuid : IComparable<SerializableGuid>
    {
        [SerializeField]
        private string guidString;
        [NonSerialized]
        private Guid? guidCache;

        /// <summary>
        /// Parses only while the cache is empty, so once a parse succeeds later calls skip parsing.
        /// A failed parse leaves the cache null and is retried on the next call; that call returns
        /// false and sets guid to Guid.Empty.
        /// </summary>
        public bool TryGetGuid(out Guid guid)
        {
            if (guidCache == null && Guid.TryParse(guidString, out var guidParsed))
            {
                guidCache = guidParsed;
            }
            guid = guidCache.HasValue ? guidCache.Value : default;
            return guidCache != null;
        }

        /// <summary>
        /// Two valid ids compare by Guid. Otherwise the two validity flags are compared, which
        /// places an unparseable id before a valid one and ranks two unparseable ids as equal.
        /// </summary>
        public int CompareTo(SerializableGuid other)
        {
            bool thisIsGuid = TryGetGuid(out var aGuid);
            bool otherIsGuid = other.TryGetGuid(out var bGuid);

            if (thisIsGuid && otherIsGuid)
                return aGuid.CompareTo(bGuid);
            else
                return thisIsGuid.CompareTo(otherIsGuid);
        }

        public override string ToString()
        {
            return guidString;
        }

        /// <summary>
        /// Every unparseable id hashes to 0; this agrees with Equals, because such ids never
        /// compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (TryGetGuid(out var thisGuid) == false)
                return 0;
            return thisGuid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is not SerializableGuid b) return false;

            return this == b;
        }

        public static bool operator ==(SerializableGuid a, SerializableGuid b)
        {
            // Two nulls are equal, and null against non-null is not.
            if (a is null || b is null)
                return a is null && b is null;
            bool aIsGuid = a.TryGetGuid(out var aGuid);
            bool bIsGuid = b.TryGetGuid(out var bGuid);
            return aIsGuid && bIsGuid && aGuid == bGuid;
        }

        public static bool operator !=(SerializableGuid a, SerializableGuid b)
        {
            return !(a == b);
        }

        public static bool operator ==(SerializableGuid a, Guid bGuid)
        {
            if (a is null)
                return false;
            return a.TryGetGuid(out var aGuid) && aGuid == bGuid;
        }

        public static bool operator !=(SerializableGuid a, Guid bGuid)
        {
            return !(a == bGuid);
        }

        public static bool operator ==(Guid aGuid, SerializableGuid b)
        {
            return b == aGuid;
        }

        public static bool operator !=(Guid aGuid, SerializableGuid b)
        {
            return !(aGuid == b);
        }

        public static SerializableGuid GenerateNew()
        {
            Guid guid = Guid.NewGuid();
            return (SerializableGuid) guid;
        }

        /// <summary>
        /// Throws FormatException for text that doesn't parse, so assigning a string only ever
        /// yields a parsed instance.
        /// </summary>
        public static implicit operator SerializableGuid(string stringGuid)
        {
            if (Guid.TryParse(stringGuid, out var guid))
            {
                return (SerializableGuid) guid;
            }
            else
            {
                throw new FormatException("guid value '" + stringGuid + "' could not be parsed");
            }
        }

        public static implicit operator SerializableGuid(Guid guid)
        {
            return new SerializableGuid()
            {
                guidString = guid.ToString(),
                guidCache = guid,
            };
        }
    }
}
