/*
 * Partitions the grid into trickling areas fed by spawners. Initialize resets the spawning
 * distance table and flood-fills from each entity typed "Spawner", following its direction and the
 * two diagonals ahead, and records in that table which spawner claims each cell. It then merges
 * fills that share cells, gathers every remaining trickle-able cell into one extra fill, and turns
 * each fill into a TricklingArea. ValidateLevel reruns Initialize and, in directional mode,
 * reports areas that do not have exactly one direction.
 */
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using UnityEngine;


namespace PuzzleCore
{
    public class InitTricklingAreas : Controller
    {
        [Inject] private Grid grid;
        [Inject] private Pool pool;
        [Inject] private Round round;
        [Inject] private SpawningDistances spawningDistances;
        [Inject] private TricklingAreas tricklingAreas;


        /// <summary>
        /// One fill's cells plus the spawning directions that feed it; after a merge it holds the
        /// directions of all its parts.
        /// </summary>
        private class FloodFillWithDirections
        {
            public HashSet<IntVector2> floodFill;
            public HashSet<Direction> directions;
        }

        public void Initialize()
        {
            // Must come first, because the flood fill reads and overwrites per-cell entries of
            // this table.
            spawningDistances.Init(grid.size);

            // List order matters: earlier spawners claim free cells first, and the first spawner's
            // direction is used for the leftover area.
            List<Entity> spawners = pool.entities.FindAll(e => e.type == "Spawner");

            List<FloodFillWithDirections> floodFills = FloodFillAndCalculateDistances(spawners);

            JoinFloodFills(floodFills);

            AddFloodFillWithEverythingNotIncluded(floodFills, spawners);

            tricklingAreas.areas = CreateTricklingAreas(floodFills);
        }

        private List<FloodFillWithDirections> FloodFillAndCalculateDistances(List<Entity> spawners)
        {
            List<FloodFillWithDirections> floodFills = new List<FloodFillWithDirections>(spawners.Count);

            for (int i = 0; i < spawners.Count; i++)
            {
                Entity spawner = spawners[i];
                IntVector2 spawnerDirVector = spawner.spawning.direction.DirToVector2();

                IntVector2 startPos = spawner.gridPosition + spawnerDirVector;
                // Taken from a shared pool; JoinFloodFills clears and releases the sets it merges
                // away.
                HashSet<IntVector2> floodFill = Pool<HashSet<IntVector2>>.Create();
                FloodFillRecursively(startPos, spawner, ref floodFill, 1, 0);
                // Added afterwards because CanTrickleTo rejects spawner fields, so the walk never
                // enters the spawner's own cell.
                floodFill.Add(spawner.gridPosition);

                floodFills.Add(new FloodFillWithDirections()
                {
                    floodFill = floodFill,
                    directions = new HashSet<Direction>() { spawner.spawning.direction }
                });
            }

            return floodFills;
        }

        /// <summary>
        /// Depth-first walk. A trickle-able cell not yet in this fill is added and possibly claimed
        /// for this spawner. The walk then continues straight ahead with the same turns, and to
        /// both diagonal-ahead cells with one more turn, all one crude step further. Visited cells
        /// are skipped, so each cell keeps the distance and turns of the first path that reached
        /// it. Example: the start cell has distance 1 and 0 turns; the next straight cell gets 2
        /// and 0; each diagonal gets 2 and 1.
        /// </summary>
        private void FloodFillRecursively(IntVector2 pos, Entity spawner, ref HashSet<IntVector2> floodFill, int crudeDistance, int turns)
        {
            if (CanTrickleTo(pos) && !floodFill.Contains(pos))
            {
                floodFill.Add(pos);

                IntVector2 forwardVec = spawner.spawning.direction.DirToVector2();

                SpawningDistanceInfo info = spawningDistances.infos[pos.x, pos.y];
                if (info.spawner != null)
                {
                    //determine the primary direction
                    int x = info.spawner.spawning.direction.DirToX() == 0 ? 0 : 1;
                    // Same axis rule applied to this spawner: 0 when its direction has no X
                    // component, otherwise 1.
                    int dirIndexX = forwardVec.x == 0 ? 0 : 1;
                    //get the distance of the other 2 coords (the secondary direction)
                    int gridToThisSecondDirectionDistance = Mathf.Abs(pos[x] - info.spawner.gridPosition[x]);
                    int thisSpawnerToThisSecondDirectionDistance = Mathf.Abs(pos[dirIndexX] - spawner.gridPosition[dirIndexX]);

                    // This spawner takes a cell held by another when the stored path has more
                    // turns. On equal turns, it takes it when the stored spawner lies farther
                    // across its own direction; on that tie too, when the stored crude distance is
                    // larger. Example: stored 1 turn against new 0 wins outright; with 0 turns
                    // each, stored 2 sideways against new 0 sideways also wins.
                    bool turnsAreMuchMore = info.turns > turns;
                    bool turnsAreEqual = info.turns == turns;
                    bool straightLineIsBetter = gridToThisSecondDirectionDistance > thisSpawnerToThisSecondDirectionDistance;
                    bool straightLineDoesntMatter = gridToThisSecondDirectionDistance == thisSpawnerToThisSecondDirectionDistance;
                    bool newSpawnerHasCloserDistance = info.crudeDistance > crudeDistance;

                    if (turnsAreMuchMore || (turnsAreEqual && (straightLineIsBetter || (straightLineDoesntMatter && newSpawnerHasCloserDistance))))
                    {
                        info.spawner = spawner;
                        info.crudeDistance = crudeDistance;
                        info.turns = turns;
                    }
                }
                else
                {
                    // A cell not yet claimed goes to the first spawner whose walk reaches it.
                    info.spawner = spawner;
                    info.crudeDistance = crudeDistance;
                    info.turns = turns;
                }

                spawningDistances.infos[pos.x, pos.y] = info;

                IntVector2 newForwardPos = pos + forwardVec;
                IntVector2 localForwardVec = forwardVec.GetOrthogonal();
                IntVector2 diagonalForwardPos = newForwardPos + localForwardVec;
                IntVector2 diagonalBackwardPos = newForwardPos - localForwardVec;

                // Turns is raised only after the straight-ahead branch, so only the diagonal
                // branches count a turn; straight-ahead also runs first under the first-path rule.
                crudeDistance += 1;
                FloodFillRecursively(newForwardPos, spawner, ref floodFill, crudeDistance, turns);
                turns += 1;
                FloodFillRecursively(diagonalForwardPos, spawner, ref floodFill, crudeDistance, turns);
                FloodFillRecursively(diagonalBackwardPos, spawner, ref floodFill, crudeDistance, turns);
            }
        }

        /// <summary>
        /// A cell can take trickled items when it is on the grid and its field is neither an empty
        /// field nor a spawner.
        /// </summary>
        private bool CanTrickleTo(IntVector2 position)
        {
            return grid.IsValidPosition(position) && !grid.GetField(position).IsEmptyField() && !grid.GetField(position).IsSpawner();
        }

        /// <summary>
        /// Walks fills from the back. When fill i shares a cell with an earlier fill j, i's cells
        /// and directions merge into j, and i is removed and its set released. A fill that absorbed
        /// a later one can still merge into an earlier one on its own turn, so afterwards no two
        /// fills share a cell.
        /// </summary>
        private void JoinFloodFills(List<FloodFillWithDirections> floodFills)
        {
            //join floodFills that overlap
            for (int i = floodFills.Count - 1; i >= 1; i--)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    FloodFillWithDirections floodFillI = floodFills[i];
                    FloodFillWithDirections floodFillJ = floodFills[j];

                    if (floodFillJ.floodFill.Overlaps(floodFillI.floodFill))
                    {
                        floodFillJ.floodFill.UnionWith(floodFillI.floodFill);
                        floodFillJ.directions.UnionWith(floodFillI.directions);

                        floodFills.RemoveAt(i);

                        floodFillI.floodFill.Clear();
                        Pool<HashSet<IntVector2>>.Release(floodFillI.floodFill);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every trickle-able cell not in any fill into one extra fill, even when those
        /// cells form separate pockets; nothing is added when there are none.
        /// </summary>
        private void AddFloodFillWithEverythingNotIncluded(List<FloodFillWithDirections> floodFills, List<Entity> spawners)
        {
            HashSet<IntVector2> floodFillRest = new HashSet<IntVector2>();
            for (int x = 0; x < grid.size.x; x++)
            {
                for (int y = 0; y < grid.size.y; y++)
                {
                    IntVector2 pos = new IntVector2(x, y);

                    if (!CanTrickleTo(pos))
                    {
                        continue;
                    }

                    bool addPosToRest = true;
                    foreach (var floodFill in floodFills)
                    {
                        if (floodFill.floodFill.Contains(pos))
                        {
                            addPosToRest = false;
                            break;
                        }
                    }

                    if (addPosToRest)
                    {
                        floodFillRest.Add(pos);
                    }
                }
            }

            if (floodFillRest.Count > 0)
            {
                // The leftover area takes the first spawner's direction, or Down when the level
                // has no spawners.
                var direction = spawners.Count > 0 ? spawners[0].spawning.direction : Direction.Down;

                FloodFillWithDirections newRestFlodFill = new FloodFillWithDirections()
                {
                    floodFill = floodFillRest,
                    directions = new HashSet<Direction>() { direction }
                };

                floodFills.Add(newRestFlodFill);
            }
        }

        /// <summary>
        /// Builds one area per fill, reusing the fill's own position and direction sets. The bound
        /// is the inclusive minimum and maximum cell. Every fill holds at least one cell, so the
        /// int.MaxValue and int.MinValue seeds are always replaced.
        /// </summary>
        private TricklingArea[] CreateTricklingAreas(List<FloodFillWithDirections> floodFills)
        {
            TricklingArea[] areas = new TricklingArea[floodFills.Count];

            for (int i = 0; i < floodFills.Count; i++)
            {
                IntVector2 min = new IntVector2(int.MaxValue, int.MaxValue);
                IntVector2 max = new IntVector2(int.MinValue, int.MinValue);

                FloodFillWithDirections floodFill = floodFills[i];
                foreach (var pos in floodFill.floodFill)
                {
                    if (pos.x < min.x)
                    {
                        min.x = pos.x;
                    }

                    if (pos.y < min.y)
                    {
                        min.y = pos.y;
                    }

                    if (pos.x > max.x)
                    {
                        max.x = pos.x;
                    }

                    if (pos.y > max.y)
                    {
                        max.y = pos.y;
                    }
                }

                // Takes whichever direction the set enumerates first; for a merged area with
                // several directions, OnConfirmDirection can later choose among them.
                Direction direction = floodFill.directions.First<Direction>();

                var tricklingArea = new TricklingArea()
                {
                    positions = floodFill.floodFill,
                    directions = floodFill.directions,
                    bound = new IntBound() { min = min, max = max },
                    direction = direction,
                    reverseDirection = DirectionalTrickling.Reverse(direction)
                };

                areas[i] = tricklingArea;
            }

            return areas;
        }

        private static void DebugLogFloodFills(List<FloodFillWithDirections> floodFills)
        {
            for (int i = 0; i < floodFills.Count; i++)
            {
                Debug.Log("Fill " + i);
                Debug.Log(string.Join(", ", floodFills[i].floodFill.Select(vec => vec.ToString()).ToArray()) + " count " + floodFills[i].floodFill.Count);
            }
        }

        private static void DebugLogTricklingAreas(TricklingArea[] areas)
        {
            foreach (var area in areas)
            {
                Debug.Log(area.ToString());
            }
        }

        #region DebugLogDistance
        /// <summary>
        /// Prints the distance table row by row from the highest y down. Each cell shows its crude
        /// distance and the claiming spawner's position, or an x placeholder when the distance is
        /// int.MaxValue.
        /// </summary>
        private void DebugLogDistances()
        {
            string s = "\n";

            for (int j = grid.size.y - 1; j >= 0; j--)
            {
                for (int i = 0; i < grid.size.x; i++)
                {
                    var info = spawningDistances.infos[i, j];
                    if (info.crudeDistance == int.MaxValue)
                    {
                        s += "x (x,x)  ";
                    }
                    else
                    {
                        s += (info.crudeDistance + " " + info.spawner.gridPosition) + "  ";
                    }
                }
                s += "\n";
            }

            Debug.Log(s);
        }
        #endregion

        /// <summary>
        /// Rebuilds the areas first, so the check sees this level's layout; this also replaces
        /// tricklingAreas.areas as a side effect.
        /// </summary>
        public void ValidateLevel(Level currentLevel, LevelValidationResult result)
        {
            Initialize();
            ValidateAreasDontHaveTooManyDirections(currentLevel, result);
        }

        /// <summary>
        /// Only directional mode checks: an area merged from spawners that point different ways
        /// fails with an error.
        /// </summary>
        private void ValidateAreasDontHaveTooManyDirections(Level currentLevel, LevelValidationResult result)
        {
            if (currentLevel.tricklingConfig.tricklingMode == TricklingMode.Directional)
            {
                foreach (var tricklingArea in tricklingAreas.areas)
                {
                    if (tricklingArea.directions.Count != 1)
                    {
                        result.Error(string.Format("Area {0} has invalid number of directions: {1}",
                            tricklingArea, tricklingArea.directions.Count));
                    }
                }
            }
        }
    }
}
