/*
 * Each Group<T> adds itself at construction to a static list kept per T, so RemoveFromAllGroups
 * and ClearAll reach every group ever made. Groups are never removed from that list.
 */
using System.Collections;
using System.Collections.Generic;

namespace PuzzleCore {
    public class Group<T> : IEnumerable<T> {
        static List<Group<T>> groups = new List<Group<T>>();
        List<T> items = new List<T>();

        public Group() {
            if (!groups.Contains(this))
                groups.Add(this);
        }

        /// <summary>
        /// List.Remove drops only the first occurrence, so an item added twice to a group stays
        /// there once.
        /// </summary>
        public static void RemoveFromAllGroups(T item) {
            foreach (var group in groups)
                group.items.Remove(item);
        }

        public static void ClearAll() {
            foreach (var group in groups)
                group.items.Clear();
        }

        public void Add(T item) {
            items.Add(item);
        }

        public void Remove(T item) {
            items.Remove(item);
        }

        public void Ensure(T item) {
            items.Ensure(item);
        }

        /// <summary>
        /// Iterates backward, so the current item can be removed during enumeration.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            for (var i = items.Count - 1; i >= 0; i--)
                yield return items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public int Count { get { return items.Count; } }

        public void Clear() {
            items.Clear();
        }

        public T this[int index] {
            get { return items[index]; }
            set { items[index] = value; }
        }
    }
}
