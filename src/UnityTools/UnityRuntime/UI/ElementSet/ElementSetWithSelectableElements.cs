// ElementSet<T> whose elements can be selected: keeps at most one selected through SetSingleSelected.
using UnityTools.Common;
using UnityTools.UnityRuntime.UI.Element;

namespace UnityTools.UnityRuntime.UI.ElementSet
{
    public class ElementSetWithSelectableElements<T> : ElementSet<T> where T : ElementBase, ISelectableElement
    {
        internal ElementSetWithSelectableElements(ElementSet owner) : base(owner)
        {
        }

        /// <summary>
        /// The first active element that reports IsSelected, or null; hidden elements past
        /// activeCount are never checked.
        /// </summary>
        public T SelectedElement
        {
            get
            {
                foreach (T element in ActiveElements)
                    if (element.IsSelected)
                        return element;
                return null;
            }
        }

        /// <summary>
        /// Passing null, or an element outside the active ones, deselects every active element.
        /// </summary>
        public void SetSingleSelected(T selected)
        {
            foreach (T element in ActiveElements)
                element.SetSelected(element == selected);
        }
    }
}
