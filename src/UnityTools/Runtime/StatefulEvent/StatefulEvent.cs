/*
 * Exposes the inherited value-with-change-event type through IStatefulEvent<T>, whose members the
 * base class supplies, with factories that fix the equality test it uses.
 */
using System;

namespace UnityTools.Runtime.StatefulEvent
{
    public interface IStatefulEvent<T>
    {
        T Value { get; }
        event Action<T> OnValueChanged;
    }

    /// <summary>A value with a change event: Set raises OnValueChanged only when the new value differs.</summary>
    public class StatefulEventInt<T> : IxvoNo.Common.StatefulEvent.StatefulEventInt<T>, IStatefulEvent<T>
    {
        public StatefulEventInt(T initialValue, Func<T, T, bool> areEqual) : base(initialValue, areEqual) { }
    }

    public static class StatefulEventInt
    {
        /// <summary>
        /// Default equality means reference identity for a class without an Equals override, so
        /// setting a new object with equal contents still counts as a change.
        /// </summary>
        public static StatefulEventInt<T> Create<T>(T initialValue) => CreateCustom(initialValue, System.Collections.Generic.EqualityComparer<T>.Default.Equals);
        public static StatefulEventInt<T> CreateEnum<T>(T initialValue) where T : struct, Enum => Create(initialValue);
        public static StatefulEventInt<T> CreateCustom<T>(T initialValue, Func<T, T, bool> areEqual) => new StatefulEventInt<T>(initialValue, areEqual);
    }
}
