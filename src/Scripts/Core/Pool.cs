/*
 * Owns the live entity list. CreateEntity takes a spare entity from the internal list when one
 * exists and otherwise makes a new one. DestroyEntity removes an entity from the live list and
 * from every Group<Entity>.
 */
using System.Collections;
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    public class Pool : IEnumerable<Entity> {
        const int maxPoolSize = 0;

        List<Entity> pool = new List<Entity>();

        public List<Entity> entities = new List<Entity>();

        public IEnumerator<Entity> GetEnumerator() {
            for (var i = entities.Count - 1; i >= 0; i--)
                yield return entities[i];
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public int Count { get { return entities.Count; } }

        public Entity this[int index] {
            get { return entities[index]; }
            set { entities[index] = value; }
        }

        public Entity CreateEntity(bool addToEntityList = true) {
            Entity e;
            if (pool.Count > 0) {
                e = pool.PopFirst();
            } else {
                e = new Entity();
            }
            if (addToEntityList)
                Add(e);
            return e;
        }

        public void Add(Entity e) {
            // A timeAddedToEntities of -1 marks an entity not yet added. Once it is stamped with
            // Engine.time the entity is never appended again, so repeated Add calls can't
            // duplicate it.
            if (e.timeAddedToEntities == -1) {
                entities.Add(e);
                e.timeAddedToEntities = Engine.time;
            }
        }

        public void DestroyEntity(Entity e) {
            if (pool.Count < maxPoolSize)
                pool.Add(e);
            entities.Remove(e);
            Group<Entity>.RemoveFromAllGroups(e);
        }

        /// <summary>
        /// Destroys the views and empties the live list, but leaves groups as they are.
        /// </summary>
        public void Clear() {
            foreach (var e in entities)
                e.DestroyViewIfExisting();
            entities.Clear();
        }
    }
}
