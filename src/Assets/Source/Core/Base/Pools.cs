using System.Collections;
using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>The static object pools, emptied together when the core is cleared.</summary>
    public static class Pools
    {
        static readonly List<IList> pools = new List<IList>();

        public static void Register(IList pool)
        {
            if (!pools.Contains(pool)) pools.Add(pool);
        }

        public static void Clear()
        {
            foreach (var pool in pools) pool.Clear();
        }
    }
}
