using System;
using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>A static pool of reusable instances; released instances are cleared (IPoolable.Clear or their own
    /// Clear method) before they are handed out again.</summary>
    public static class Pool<T> where T : class, new()
    {
        static readonly List<T> items = new List<T>();
        static readonly Action<T> clear = FindClear();

        public static T Create()
        {
            Pools.Register(items);
            return items.PopLast() ?? new T();
        }

        public static void Release(T item)
        {
            clear(item);
            items.Add(item);
        }

        static Action<T> FindClear()
        {
            if (typeof(IPoolable).IsAssignableFrom(typeof(T))) return item => ((IPoolable)item).Clear();
            var method = typeof(T).GetMethod("Clear", Type.EmptyTypes);
            return method != null ? (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), method) : item => { };
        }
    }
}
