using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CALTAVIA.Common
{
    /// <summary>
    /// Hands out ids from one counter for each kind, from any thread.
    /// </summary>
    public static class IDs
    {
        private static readonly ConcurrentDictionary<string, StrongBox<int>> mCounters = new ConcurrentDictionary<string, StrongBox<int>>();

        public static int NewID(string kind)
        {
            return Interlocked.Increment(ref mCounters.GetOrAdd(kind, k => new StrongBox<int>()).Value);
        }
    }
}
