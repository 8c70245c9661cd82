/*
 * Stores a Guid as text so JsonUtility can write it, and converts implicitly to and from Guid.
 * Guid.Empty is stored as null, and null or empty text reads back as Guid.Empty. Equality, hashing
 * and ToString all go through the parsed Guid, so values compare by Guid, not by text; upper- and
 * lower-case text of one Guid are equal.
 */
using System;
using UnityEngine;

namespace IxvoNo.Common.Serialization
{
    /// <summary>A Guid that Unity's JsonUtility can store: kept as its text; default is Guid.Empty.</summary>
    [Serializable]
    public struct GuidSerializable : IEquatable<GuidSerializable>
    {
        [SerializeField] private string value;

        public GuidSerializable(Guid guid)
        {
            // Guid.Empty becomes null, so a default struct and one made from Guid.Empty compare
            // equal.
            value = guid == Guid.Empty ? null : guid.ToString();
        }

        /// <summary>
        /// Guid.Parse throws FormatException on stored text that is not a Guid.
        /// </summary>
        private Guid ToGuid() => string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value);

        public static implicit operator Guid(GuidSerializable source) => source.ToGuid();
        public static implicit operator GuidSerializable(Guid source) => new GuidSerializable(source);

        public static bool operator ==(GuidSerializable a, GuidSerializable b) => a.ToGuid() == b.ToGuid();
        public static bool operator !=(GuidSerializable a, GuidSerializable b) => !(a == b);
        public static bool operator ==(GuidSerializable a, Guid b) => a.ToGuid() == b;
        public static bool operator !=(GuidSerializable a, Guid b) => !(a == b);
        public static bool operator ==(Guid a, GuidSerializable b) => a == b.ToGuid();
        public static bool operator !=(Guid a, GuidSerializable b) => !(a == b);

        public bool Equals(GuidSerializable other) => this == other;
        /// <summary>
        /// Equals also accepts a boxed Guid, matching the mixed == operators.
        /// </summary>
        public override bool Equals(object obj) => obj is GuidSerializable other ? this == other : obj is Guid guid && this == guid;
        public override int GetHashCode() => ToGuid().GetHashCode();
        public override string ToString() => ToGuid().ToString();

        public static GuidSerializable[] ConvertArray(Guid[] source) => Array.ConvertAll(source, guid => (GuidSerializable)guid);
    }

    public static class GuidSerializableExtensions
    {
        public static Guid[] ConvertArray(this GuidSerializable[] source) => Array.ConvertAll(source, guid => (Guid)guid);
        public static GuidSerializable[] ConvertArray(this Guid[] source) => GuidSerializable.ConvertArray(source);
    }
}
