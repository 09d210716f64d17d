/*
 * Builds a fixed default spawning set of six entries that differ only by configuration, plus a
 * minimum move count of two.
 */
using System.Collections.Generic;

namespace PuzzleCore {
    public static class DefaultSpawningSet {
        /// <summary>
        /// Each call constructs a fresh SpawningSet and list, so a caller can change the returned
        /// entries without altering what later calls return.
        /// </summary>
        public static SpawningSet Create() {
            // Only entries and minMoves are assigned here; any other SpawningSet members keep the
            // defaults their type declares.
            return new SpawningSet {
                entries = new List<SpawningSet.Entry> {
                    new SpawningSet.Entry {
                        // All six entries share definition o, weight 100, min 0 and max -1; only
                        // configuration differs, running from 1 to 6.
                        definition = "o",
                        configuration = "1",
                        weight = 100,
                        min = 0,
                        max = -1
                    },
                    new SpawningSet.Entry {
                        definition = "o",
                        configuration = "2",
                        weight = 100,
                        min = 0,
                        max = -1
                    },
                    new SpawningSet.Entry {
                        definition = "o",
                        configuration = "3",
                        weight = 100,
                        min = 0,
                        max = -1
                    },
                    new SpawningSet.Entry {
                        definition = "o",
                        configuration = "4",
                        weight = 100,
                        min = 0,
                        max = -1
                    },
                    new SpawningSet.Entry {
                        definition = "o",
                        configuration = "5",
                        weight = 100,
                        min = 0,
                        max = -1
                    },
                    new SpawningSet.Entry {
                        definition = "o",
                        configuration = "6",
                        weight = 100,
                        min = 0,
                        max = -1
                    }
                },
                minMoves = 2
            };
        }
    }
}
