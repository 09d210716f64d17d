/*
 * Extension helpers that test whether an entity is a spawner or carries spawning data, and that
 * record on an item which spawning set produced it, falling back to the level's default set.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace PuzzleCore
{
    public static class EntitySpawningExtensions
    {
        public static bool IsSpawning(this Entity e)
        {
            return e != null && e.spawning != null;
        }

        /// <summary>
        /// IsSpawning only checks for a SpawningComponent, while IsSpawner checks the type string;
        /// both return false for null.
        /// </summary>
        public static bool IsSpawner(this Entity e)
        {
            return e != null && e.type == "Spawner";
        }

        /// <summary>
        /// A negative spawnedBy leaves the item untouched. When the index is out of range or no
        /// entry matches, the default set id is used if the flag is set; otherwise the old value
        /// stays.
        /// </summary>
        public static void SetSpawnedBy(this Entity item, int spawnedBy, Level level, bool useDefaultIfDefinitionNotIncludedInSet = true)
        {
            if (spawnedBy > -1)
            {
                if (spawnedBy < level.spawningSets.Count)
                {
                  List<SpawningSet.Entry> spawningEntries = level.spawningSets[spawnedBy].entries;
                  for (int j = 0; j < spawningEntries.Count; j++)
                  {
                    SpawningSet.Entry spawnerEntry = spawningEntries[j];
                    // An item without a configuration matches any entry with the same definition.
                    // The first matching entry wins.
                    if (spawnerEntry.definition == item.definition            
                    && (string.IsNullOrEmpty(item.configuration) || spawnerEntry.configuration == item.configuration))
                    {
                      item.spawnedBy = spawnedBy; 
                      return;
                    }
                  }
                }

                if (useDefaultIfDefinitionNotIncludedInSet)
                {
                  item.spawnedBy = level.defaultSpawningSet.id;
                }
            }
        }

    }
}
