/*
 * Instantiates UI controls from prefabs that the root's local resources look up by control type,
 * and attaches them under a given parent. The anchored overload builds on the plain one and then
 * sets the RectTransform anchor with an optional offset.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine;
using IxvoNo.uGUIForms;
using UnityExtensions.Extensions;

#pragma warning disable CS0114 //Functions should be hidden with the new keyword

namespace IxvoNo.UI.Controls
{
    public abstract class Base : IxvoNo.UI.Common.Base
    {
        protected static T Create<T>(Transform parent, Anchor anchor, float offset = 0) where T : MonoBehaviour
        {
            var control = Create<T>(parent);

            // Requires the prefab root to carry a RectTransform, since the anchor is applied to it
            // directly.
            control.GetComponent<RectTransform>().SetAnchor(anchor, offset);

            return control;
        }

        protected static T Create<T>(Transform parent) where T : MonoBehaviour
        {
            T prefab = IxvoNo.Root.Root.LocalResources.GetPrefab<T>();

            var result = GameObject.Instantiate(prefab);
            // SetParent keeps the world position by default, which can change the local scale
            // under a scaled parent.
            result.transform.SetParent(parent);
            // Restores the prefab's own local scale after parenting, so the control keeps its
            // authored size whatever the parent's scale is.
            result.transform.localScale = prefab.transform.localScale;

            return result;
        }

    }
}
