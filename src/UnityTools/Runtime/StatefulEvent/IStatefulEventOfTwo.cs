// A pair of values that change together (the external renderer's status text and the time it was set), as the monitor reads them.
namespace UnityTools.Runtime.StatefulEvent
{
    /// <summary>
    /// Only the two current values; this interface has no change event.
    /// </summary>
    public interface IStatefulEvent<T1, T2>
    {
        T1 Value1 { get; }
        T2 Value2 { get; }
    }
}
