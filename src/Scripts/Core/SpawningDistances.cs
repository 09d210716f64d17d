/*
 * Holds one spawning distance record per board cell.
 */
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    public class SpawningDistances : Model {
        public SpawningDistanceInfo[,] infos;

        public SpawningDistances() {
        }

        /// <summary>
        /// Every cell starts with no spawner, zero turns and the largest int as distance, so any
        /// real distance compares smaller.
        /// </summary>
        public void Init(IntVector2 size) {
            infos = new SpawningDistanceInfo[size.x, size.y];
            for (var x = 0; x < size.x; x++)
                for (var y = 0; y < size.y; y++)
                    infos[x, y] = new SpawningDistanceInfo { spawner = null, crudeDistance = int.MaxValue, turns = 0 };
        }
    }
}
