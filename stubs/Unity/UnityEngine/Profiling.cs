// Stand-in for UnityEngine.Profiling: memory figures from the .NET runtime.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoHeapSizeLong() => System.GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => System.Environment.WorkingSet;
    }
}
