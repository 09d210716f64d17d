/*
 * Describes a weighted set of spawn entries identified by id. GetEntriesForDefinition narrows the
 * entries to one definition and caches the result, and PickSpawningSetEntry draws one entry from
 * such a list by weight. Each entry stores its definition and configuration as one string for
 * JsonUtility and splits it back after loading.
 */
using System;
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    [System.Serializable]
    public class SpawningSet {
        public int id;
        public List<Entry> entries;
        public int minMoves = 2;
        public int minMoveCreationDistance;

        [NonSerialized]
        public bool active = true;

        /// <summary>
        /// Filled lazily, one list per definition; a cached list is not refreshed if entries change
        /// later.
        /// </summary>
        Dictionary<string, List<Entry>> definitionToEntries = new Dictionary<string, List<Entry>>();

        public SpawningSet() {
        }

        public SpawningSet(int id, List<Entry> entries, int minMoves, int minMoveCreationDistance) {
            this.id = id;
            this.entries = entries;
            this.minMoves = minMoves;
            this.minMoveCreationDistance = minMoveCreationDistance;
        }

        public List<Entry> GetEntriesForDefinition(string definition) {
            // A null or empty definition returns the entries list itself.
            if (string.IsNullOrEmpty(definition))
                return entries;
            List<Entry> entriesFound;
            if (!definitionToEntries.TryGetValue(definition, out entriesFound)) {
                entriesFound = entries.FindAll(e => e.definition == definition);
                definitionToEntries[definition] = entriesFound;
            }
            return entriesFound;
        }

        public SpawningSet Clone() {
            // Copies the list, and since Entry is a struct, each entry as well; the copy starts
            // with an empty cache.
            return new SpawningSet(id, new List<Entry>(entries), minMoves, minMoveCreationDistance);
        }

        public static Entry PickSpawningSetEntry(List<Entry> entries) {
            // An entry with weight int.MaxValue wins outright, and the first such entry is
            // returned.
            foreach (var entrie in entries)
                if (entrie.weight == int.MaxValue)
                    return entrie;
            var weightSum = entries.SumBy(a => a.weight);
            if (weightSum > 0) {
                // Example: weights 1 and 3 sum to 4, so a draw of 0 picks the first entry and 1, 2
                // or 3 picks the second.
                var currentWeight = LogicRandom.Range(0, weightSum);
                var sum = 0;
                foreach (var entry in entries) {
                    sum += entry.weight;
                    if (currentWeight < sum)
                        return entry;
                }
            }
            // Reached when the list is empty or the weights sum to zero or less; a fixed fallback
            // entry is returned instead of null.
            Log.Warning("No entry found in spawning set.");
            return new Entry {
                definition = "o",
                configuration = "0"
            };
        }

        [Serializable]
        public struct Entry : IEquatable<Entry>, ISerializationCallbackReceiver {
            /// <summary>
            /// Each setter rebuilds entityConfig, so a null configuration leaves entityConfig equal
            /// to the definition.
            /// </summary>
            public string definition {
                get { return _definition; }
                set {
                    _definition = value;
                    entityConfig = definition + configuration;
                }
            }
            public string configuration {
                get { return _configuration; }
                set {
                    _configuration = value;
                    entityConfig = definition + configuration;
                }
            }
            public bool IsValid { get { return definition != null; } }
            /// <summary>
            /// Serialized form: the first character is the definition and the rest is the
            /// configuration, so "ab3" splits into "a" and "b3".
            /// </summary>
            public string entityConfig; // can be changed in prefabs
            public int weight;
            public int min;
            public int max;
            string _definition;
            string _configuration;
            /// <summary>
            /// Runtime only, and left out of equality and hashing.
            /// </summary>
            [NonSerialized]
            public int index;

            public bool Equals(Entry other) {
                return string.Equals(definition, other.definition) && string.Equals(configuration, other.configuration) && weight == other.weight && min == other.min && max == other.max;
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is Entry && Equals((Entry)obj);
            }

            public override int GetHashCode() {
                unchecked {
                    var hashCode = (definition != null ? definition.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (configuration != null ? configuration.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ weight;
                    hashCode = (hashCode * 397) ^ min;
                    hashCode = (hashCode * 397) ^ max;
                    return hashCode;
                }
            }

            // Unity/JsonUtility has no proper support for serializaiton of properties,
            // so we have to copy the original properites to the fields used for serialization.
            public void OnBeforeSerialize() {
                // When both parts are null this stores an empty string, which after loading gives
                // a null definition and IsValid false.
                entityConfig = definition + configuration;
            }

            // Unity/JsonUtility has no proper support for serializaiton of properties,
            // so we have to set up the original properties from the fields used for serialization
            public void OnAfterDeserialize() {
                if (entityConfig != null) {
                    // A one-character string leaves configuration null.
                    _definition = entityConfig.Length > 0 ? entityConfig.Substring(0, 1) : null;
                    _configuration = entityConfig.Length > 1 ? entityConfig.Substring(1) : null;
                }
            }
        }
    }
}
