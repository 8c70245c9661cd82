// The user's drawings on the screenshot artboard, kept in the user's metadata as JSON: made from the elements, read back from the text.
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.DTS
{
    /// <summary>
    /// JsonUtility needs this attribute, and SerializeField on the private list, to read and write
    /// the elements.
    /// </summary>
    [Serializable]
    public class ArtboardState
    {
        [SerializeField] private List<ArtboardElement> elements = new List<ArtboardElement>();

        /// <summary>
        /// Copies the list, so later changes to the caller's list do not reach this state. A null
        /// argument leaves the empty list.
        /// </summary>
        public ArtboardState(List<ArtboardElement> elements)
        {
            if (elements != null)
                this.elements = new List<ArtboardElement>(elements);
        }

        /// <summary>
        /// Only the string conversion uses this, as the fallback for empty text.
        /// </summary>
        private ArtboardState()
        {
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller change this state.
        /// </summary>
        public List<ArtboardElement> GetElements()
        {
            return elements;
        }

        public static implicit operator string(ArtboardState state)
        {
            return JsonUtility.ToJson(state);
        }

        /// <summary>
        /// Never returns null. Null or empty text, a JSON null, or a document without elements all
        /// give a state with an empty list.
        /// </summary>
        public static explicit operator ArtboardState(string json)
        {
            ArtboardState state = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<ArtboardState>(json);
            if (state == null)
                state = new ArtboardState();
            if (state.elements == null)
                state.elements = new List<ArtboardElement>();
            return state;
        }
    }
}
