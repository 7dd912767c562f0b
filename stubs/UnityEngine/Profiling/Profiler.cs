// Stand-in for UnityEngine.Profiling.Profiler: memory figures from the runtime's garbage collector; reserved = the process's working set.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long usedHeapSize => GC.GetTotalMemory(false);
        public static long GetMonoHeapSize() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSize() => GC.GetTotalMemory(false);
        public static long GetTotalAllocatedMemory() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemory() => Environment.WorkingSet;
        public static long GetTotalUnusedReservedMemory() => Math.Max(0, GetTotalReservedMemory() - GetTotalAllocatedMemory());
    }
}
