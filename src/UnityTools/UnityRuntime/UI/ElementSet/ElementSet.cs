// A list of UI elements made from one prefab under one parent: Typed<T>() gives the typed view that creates, reuses and hides them.
using System.Collections.Generic;
using UnityEngine;
using UnityTools.Common;
using UnityTools.UnityRuntime.UI.Element;

namespace UnityTools.UnityRuntime.UI.ElementSet
{
    public class ElementSet : MonoBehaviour
    {
        [SerializeField] private ElementBase elementPrefab;
        [SerializeField] private Transform elementsParent;

        internal ElementBase ElementPrefab => elementPrefab;
        /// <summary>
        /// Falls back to this object's own transform.
        /// </summary>
        internal Transform ElementsParent => elementsParent != null ? elementsParent : transform;

        /// <summary>
        /// Each call makes a new typed view with its own element list. Views do not share the
        /// elements they create.
        /// </summary>
        public ElementSet<T> Typed<T>() where T : ElementBase => new ElementSet<T>(this);

        public ElementSetWithSelectableElements<T> TypedWithSelectableElements<T>() where T : ElementBase, ISelectableElement
            => new ElementSetWithSelectableElements<T>(this);
    }
}
