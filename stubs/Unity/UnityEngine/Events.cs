// Stand-in for UnityEngine.Events: UnityEvent keeps its runtime listeners and calls them, in the order they were
// added, on Invoke. Listeners are not serialized, so a copy made by Instantiate starts without them, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> listeners;

        private List<Delegate> Listeners => listeners ??= new List<Delegate>();

        internal void Add(Delegate call)
        {
            if (call != null) Listeners.Add(call);
        }

        internal void Remove(Delegate call)
        {
            int index = Listeners.LastIndexOf(call);
            if (index >= 0) Listeners.RemoveAt(index);
        }

        /// <summary>A copy, so that a listener may add or remove listeners while the event runs.</summary>
        internal Delegate[] Snapshot() => Listeners.ToArray();

        public void RemoveAllListeners() => Listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot()) call(arg0);
        }
    }
}
