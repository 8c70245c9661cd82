// Base of the UI elements: a MonoBehaviour whose visibility is switched through SetVisible (overridable, returns a promise).
using UnityEngine;
using UnityTools.Runtime.Promises;

namespace UnityTools.UnityRuntime.UI.Element
{
    public class ElementBase : MonoBehaviour
    {
        /// <summary>
        /// The default switches the object's active state and resolves at once. Overrides may
        /// return a promise that settles later.
        /// </summary>
        public virtual IPromise SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
            return Deferred.Resolved();
        }
    }
}
