// A yes/no setting kept in the user's metadata as JSON: made from the value, read back from the text.
using System;
using UnityEngine;

namespace IxvoNo.Common.Serialization
{
    [Serializable]
    public struct BooleanForJson
    {
        [SerializeField] private bool value;

        public BooleanForJson(bool value)
        {
            this.value = value;
        }

        public bool GetValue()
        {
            return value;
        }

        /// <summary>
        /// Returns JsonUtility's object form, for example true becomes {"value":true}.
        /// </summary>
        public static implicit operator string(BooleanForJson source)
        {
            return JsonUtility.ToJson(source);
        }

        public static explicit operator BooleanForJson(string json)
        {
            // A null or empty text reads as false instead of being parsed.
            return string.IsNullOrEmpty(json) ? new BooleanForJson(false) : JsonUtility.FromJson<BooleanForJson>(json);
        }
    }
}
