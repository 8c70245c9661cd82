/*
 * A read-only view of a value plus an event raised when it changes.
 */
using System;

namespace IxvoNo.Common.StatefulEvent
{
    public interface IStatefulEvent<T>
    {
        T Value { get; }
        event Action<T> OnValueChanged;
    }
}
