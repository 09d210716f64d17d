/*
 * Keeps a reusable list of entities picked from the injected pool, optionally narrowed by a
 * default filter. Set picks them in pool order and SetRandom through the pool's Random helper.
 * Each Set call replaces the previous contents and returns the list for chaining.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PuzzleCore {
    public class EntityList : Model, IEnumerable<Entity>, IPoolable {

        static readonly List<int> randomIndices = new List<int>();

        [Inject]
        Pool pool;

        public Func<Entity, bool> defaultFilter;
        public List<Entity> items = new List<Entity>();

        public EntityList() {
        }

        public void Clear() {
            items.Clear();
            defaultFilter = null;
        }

        /// <summary>
        /// An amount of -1 means no limit; otherwise the scan stops once that many matches are
        /// held, so amount 2 keeps the first two matches in pool order. The default filter applies
        /// only when useDefaultFilter is true and a filter is set.
        /// </summary>
        public EntityList Set(Func<Entity, bool> filter, int amount = -1, bool useDefaultFilter = true) {
            items.Clear();
            for (var i = 0; i < pool.entities.Count && (amount == -1 || items.Count < amount); i++) {
                var entity = pool.entities[i];
                if (filter(entity))
                    if (!useDefaultFilter || defaultFilter == null || defaultFilter(entity))
                        items.Add(entity);
            }
            return this;
        }

        public EntityList SetRandom(Func<Entity, bool> filter, int amount = -1, bool useDefaultFilter = true) {
            items.Clear();
            items.AddRange(pool.entities.Random(e => filter(e) && (!useDefaultFilter || defaultFilter == null || defaultFilter(e)), amount));
            return this;
        }

        void ResetRandomIndices() {
            var indicesCount = randomIndices.Count;
            var entityCount = pool.entities.Count;
            for (var i = 0; i < indicesCount && i < entityCount; i++)
                randomIndices[i] = i;
            for (var i = randomIndices.Count; i < entityCount; i++)
                randomIndices.Add(i);
        }

        /// <summary>
        /// Walks backward, so removing the item just yielded from items doesn't shift the ones
        /// still to come.
        /// </summary>
        public IEnumerator<Entity> GetEnumerator() {
            for (var i = items.Count - 1; i >= 0; i--)
                yield return items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public int Count { get { return items.Count; } }

        public Entity this[int index] { get { return items[index]; } }

        public Entity Random() {
            return items.Random();
        }

        /// <summary>
        /// Uses items as scratch space, so the list's previous contents are replaced; returns null
        /// when no entity passes.
        /// </summary>
        public Entity Random(Func<Entity, bool> filter, bool useDefaultFilter = true) {
            SetRandom(filter, 1, useDefaultFilter);
            return items.Count > 0 ? items[0] : null;
        }
    }
}
