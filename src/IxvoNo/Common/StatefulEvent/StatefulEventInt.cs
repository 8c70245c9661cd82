/*
 * Holds a value and raises OnValueChanged with the new value when Set receives one that the
 * comparer considers different. The static StatefulEventInt class builds instances with default
 * equality, default equality limited to enums, or a custom comparer.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Common.StatefulEvent
{
    /// <summary>A value with a change event: Set raises OnValueChanged only when the new value differs.</summary>
    public class StatefulEventInt<T> : IStatefulEvent<T>
    {
        private readonly Func<T, T, bool> areEqual;
        private T value;

        public StatefulEventInt(T initialValue, Func<T, T, bool> areEqual)
        {
            value = initialValue;
            this.areEqual = areEqual;
        }

        public T Value => value;
        /// <summary>
        /// Starting with an empty handler means raising the event never meets a null delegate.
        /// </summary>
        public event Action<T> OnValueChanged = x => { };

        public void Set(T newValue) => Set(ref newValue);

        /// <summary>
        /// The value is stored before the event fires, so a handler that reads Value already sees
        /// the new one; a value the comparer calls equal is dropped without raising anything.
        /// </summary>
        public void Set(ref T newValue)
        {
            if (areEqual(value, newValue)) return;
            value = newValue;
            OnValueChanged(newValue);
        }
    }

    public static class StatefulEventInt
    {
        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default uses IEquatable&lt;T&gt; when T implements it,
        /// otherwise Equals.
        /// </summary>
        public static StatefulEventInt<T> Create<T>(T initialValue) => CreateCustom(initialValue, EqualityComparer<T>.Default.Equals);
        public static StatefulEventInt<T> CreateEnum<T>(T initialValue) where T : struct, Enum => Create(initialValue);
        public static StatefulEventInt<T> CreateCustom<T>(T initialValue, Func<T, T, bool> areEqual) => new StatefulEventInt<T>(initialValue, areEqual);
    }
}
