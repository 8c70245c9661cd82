// Typed view of an ElementSet: Init(count, init) shows count elements (creating missing ones from the prefab) and hides the rest.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityTools.UnityRuntime.UI.Element;

namespace UnityTools.UnityRuntime.UI.ElementSet
{
    public class ElementSet<T> where T : ElementBase
    {
        private readonly ElementSet owner;
        private readonly List<T> elements = new List<T>();
        /// <summary>
        /// How many leading elements the last Init showed; ActiveElements walks only these, and
        /// Clear sets it back to 0.
        /// </summary>
        private int activeCount;

        /// <summary>
        /// Starts as an empty handler so Init can raise it without a null check; Clear restores
        /// that, which drops every subscriber.
        /// </summary>
        public event Action<T> OnElementCreated = element => { };

        internal ElementSet(ElementSet owner)
        {
            this.owner = owner;
        }

        public IEnumerable<T> ActiveElements
        {
            get
            {
                // Unity objects destroyed since the last Init compare equal to null and are
                // skipped here, so fewer than activeCount elements may be yielded.
                for (int i = 0; i < activeCount && i < elements.Count; i++)
                    if (elements[i] != null)
                        yield return elements[i];
            }
        }

        public void Init(int count, Action<T, int> initializer)
        {
            // Removes destroyed elements first, so the loop below refills the list with fresh
            // instances and indices stay contiguous.
            elements.RemoveAll(element => element == null);

            // The list only grows: Init(5) followed by Init(2) keeps all five, initializes the
            // first two and hides the other three.
            while (elements.Count < count)
            {
                T created = UnityEngine.Object.Instantiate(owner.ElementPrefab, owner.ElementsParent).GetComponent<T>();
                // The check runs after the prefab has been cloned, so a prefab without a T throws
                // only once a clone exists.
                if (created == null)
                    throw new InvalidOperationException($"Element prefab of {owner.name} has no {typeof(T).Name}");
                elements.Add(created);
                OnElementCreated(created);
            }

            activeCount = count;
            for (int i = 0; i < elements.Count; i++)
            {
                T element = elements[i];
                if (i < count)
                {
                    // Init never makes an element visible itself; the initializer receives the
                    // element and its index (0 to count-1) and must show one that an earlier Init
                    // hid.
                    initializer(element, i);
                }
                else
                {
                    // The returned promise is not awaited, so hiding may still be running when
                    // Init returns.
                    element.SetVisible(false);
                }
            }
        }

        /// <summary>
        /// Adopts T children already under the parent, skipping the prefab (if it sits there) and
        /// ones already listed; they join the pool for the next Init without changing activeCount.
        /// </summary>
        public void AddAllChildElementsToTheList()
        {
            Transform parent = owner.ElementsParent;
            for (int i = 0; i < parent.childCount; i++)
            {
                T element = parent.GetChild(i).GetComponent<T>();
                if (element != null && element != owner.ElementPrefab && !elements.Contains(element))
                    elements.Add(element);
            }
        }

        public void Clear()
        {
            foreach (T element in elements)
                if (element != null)
                    element.SetVisible(false);

            activeCount = 0;
            OnElementCreated = element => { };
        }
    }
}
