using System.Collections.Generic;

namespace alsanor.spiritbubbles
{
    /// <summary>Reuses despawned items, last in first out; makes a new one when none is left.</summary>
    public class StackBasedGenericPool<T> where T : new()
    {
        readonly Stack<T> _items = new Stack<T>();

        public T Spawn()
        {
            return _items.Count > 0 ? _items.Pop() : new T();
        }

        public void Despawn(T item)
        {
            _items.Push(item);
        }
    }
}
