/*
 * Scans a grid of entities for swaps that would complete a match by testing every placement of a
 * fixed table of shapes. Each hit is sorted into the move lists of the spawning set that produced
 * most of its pieces. Find resets its reused state, then walks the patterns in table order. For
 * each placement it checks colors, checks that both swap cells can move, drops duplicate swaps by
 * a pair id, and records the move as existing or potential. A Move keeps a pattern index that
 * GetPattern turns back into its shape. The returned list and its contents are reused by the next
 * call.
 */
using System.Collections.Generic;
using System.Linq;

namespace PuzzleCore {
    public class FindMoves : Controller {

        [Inject] Grid grid;
        [Inject] Spawner spawner;

        /// <summary>
        /// Cell offsets relative to a placement origin: positions are the cells that must share a
        /// color and size is their bounding box. Moving the piece at swipeSource, which is one of
        /// positions, into swipeTarget, which lies outside them, completes the shape.
        /// </summary>
        public struct Pattern {
            public IntVector2[] positions;
            public IntVector2 size;
            public IntVector2 swipeTarget;
            public IntVector2 swipeSource;
        }

        /// <summary>
        /// The first sixteen entries have three cells, and the swap lines them up three in a row or
        /// column; the last eight have four cells, and the swap forms a 2x2 block. For entry 0,
        /// moving (0,1) to (0,0) gives (0,0),(1,0),(2,0). Order matters, because Find keeps only
        /// the first pattern that claims a given swap.
        /// </summary>
        Pattern[] patterns = new Pattern[] {
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(1, 0), new IntVector2(2, 0) }, swipeSource = new IntVector2(0, 1), swipeTarget = new IntVector2(0, 0), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(2, 0), new IntVector2(3, 0) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(1, 0), size = new IntVector2(4, 1) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(1, 1), new IntVector2(2, 1) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(0, 1), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(1, 1), new IntVector2(2, 0) }, swipeSource = new IntVector2(1, 1), swipeTarget = new IntVector2(1, 0), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(1, 0), new IntVector2(2, 1) }, swipeSource = new IntVector2(1, 0), swipeTarget = new IntVector2(1, 1), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(1, 0), new IntVector2(2, 1) }, swipeSource = new IntVector2(2, 1), swipeTarget = new IntVector2(2, 0), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(1, 0), new IntVector2(3, 0) }, swipeSource = new IntVector2(3, 0), swipeTarget = new IntVector2(2, 0), size = new IntVector2(4, 1) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(2, 0) }, swipeSource = new IntVector2(2, 0), swipeTarget = new IntVector2(2, 1), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(1, 2), new IntVector2(1, 1), new IntVector2(0, 0) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(1, 0), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 3), new IntVector2(0, 2), new IntVector2(0, 0) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(0, 1), size = new IntVector2(1, 4) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 2), new IntVector2(0, 1), new IntVector2(1, 0) }, swipeSource = new IntVector2(1, 0), swipeTarget = new IntVector2(0, 0), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(1, 0), new IntVector2(0, 1), new IntVector2(1, 2) }, swipeSource = new IntVector2(0, 1), swipeTarget = new IntVector2(1, 1), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 0), new IntVector2(1, 1), new IntVector2(0, 2) }, swipeSource = new IntVector2(1, 1), swipeTarget = new IntVector2(0, 1), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 2), new IntVector2(1, 1), new IntVector2(1, 0) }, swipeSource = new IntVector2(0, 2), swipeTarget = new IntVector2(1, 2), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 3), new IntVector2(0, 1), new IntVector2(0, 0) }, swipeSource = new IntVector2(0, 3), swipeTarget = new IntVector2(0, 2), size = new IntVector2(1, 4) },
            new Pattern { positions = new IntVector2[] { new IntVector2(1, 2), new IntVector2(0, 1), new IntVector2(0, 0) }, swipeSource = new IntVector2(1, 2), swipeTarget = new IntVector2(0, 2), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(1, 1), new IntVector2(2, 1), new IntVector2(0, 0), new IntVector2(2, 0) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(1, 0), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(0, 0), new IntVector2(1, 1) }, swipeSource = new IntVector2(0, 0), swipeTarget = new IntVector2(0, 1), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(1, 1), new IntVector2(0, 0), new IntVector2(2, 0) }, swipeSource = new IntVector2(2, 0), swipeTarget = new IntVector2(1, 0), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 2), new IntVector2(1, 2), new IntVector2(0, 1), new IntVector2(1, 0) }, swipeSource = new IntVector2(1, 0), swipeTarget = new IntVector2(1, 1), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(2, 1), new IntVector2(0, 0), new IntVector2(1, 0) }, swipeSource = new IntVector2(2, 1), swipeTarget = new IntVector2(1, 1), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(1, 2), new IntVector2(0, 0), new IntVector2(1, 0) }, swipeSource = new IntVector2(1, 2), swipeTarget = new IntVector2(1, 1), size = new IntVector2(2, 3) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 1), new IntVector2(2, 1), new IntVector2(1, 0), new IntVector2(2, 0) }, swipeSource = new IntVector2(0, 1), swipeTarget = new IntVector2(1, 1), size = new IntVector2(3, 2) },
            new Pattern { positions = new IntVector2[] { new IntVector2(0, 2), new IntVector2(1, 1), new IntVector2(0, 0), new IntVector2(1, 0) }, swipeSource = new IntVector2(0, 2), swipeTarget = new IntVector2(0, 1), size = new IntVector2(2, 3) }
        };

        /// <summary>
        /// One match found by Find: patternIndex selects from patterns, and position is the
        /// placement origin added to every pattern offset. color is the matched color, or None when
        /// every cell was a wildcard.
        /// </summary>
        public struct Move {
            public int patternIndex;
            public EntityColor color;
            public IntVector2 position;

            public override string ToString() {
                return "Move - patternIndex: " + patternIndex + ", color: " + color + ", position: " + position + " ";
            }
        }

        /// <summary>
        /// Moves grouped for one spawning set: existingMoves use colors already on the board, while
        /// potentialMoves rely on at least one wildcard cell. Enumeration yields the existing moves
        /// before the potential ones.
        /// </summary>
        public class SpawningSetMoves : IEnumerable<Move> {

            public List<Move> existingMoves = new List<Move>();
            public List<Move> potentialMoves = new List<Move>();

            public void Clear() {
                existingMoves.Clear();
                potentialMoves.Clear();
            }

            public IEnumerator<Move> GetEnumerator() {
                foreach (Move move in existingMoves) {
                    yield return move;
                }
                foreach (Move move in potentialMoves) {
                    yield return move;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Reused across calls and indexed by spawning set, which is the same index as an item's
        /// spawnedBy.
        /// </summary>
        List<SpawningSetMoves> spawningSetMoves = new List<SpawningSetMoves>();
        /// <summary>
        /// Per-placement tally of how many pattern cells came from each spawning set.
        /// </summary>
        List<int> itemCountPerSpawner = new List<int>();
        /// <summary>
        /// Pair ids of swaps already recorded in this call, so one swap is listed once even if
        /// several patterns or placements find it.
        /// </summary>
        HashSet<int> swipes = new HashSet<int>();

        public List<SpawningSetMoves> Find(Matrix<Entity> items, List<SpawningSet> spawningSets) {

            itemCountPerSpawner.Clear();
            swipes.Clear();

            // Existing SpawningSetMoves objects are emptied rather than replaced, so a caller
            // still holding the previous result sees it cleared. EnsureAmount is then called on
            // both lists with the spawning set count.
            for (int i = 0; i < spawningSetMoves.Count; i++) {
                spawningSetMoves[i].Clear();
            }
            spawningSetMoves.EnsureAmount(spawningSets.Count);
            itemCountPerSpawner.EnsureAmount(spawningSets.Count);

            for (int i = 0; i < patterns.Length; i++) {
                Pattern pattern = patterns[i];
                // The bounds keep the whole pattern inside the grid: for a grid 8 wide and a
                // pattern 3 wide, x runs from 0 to 5.
                for (int x = 0; x <= items.size.x - pattern.size.x; x++) {
                    for (int y = 0; y <= items.size.y - pattern.size.y; y++) {
                        // colorToMatch stays None until the first non-wildcard cell sets it.
                        EntityColor colorToMatch = EntityColor.None;
                        bool match = true;
                        bool atLeastOneRandomOrIndestructibleTile = false;
                        // Reset for each placement, because counts from a failed placement would
                        // otherwise leak into the next one.
                        itemCountPerSpawner.SetEntriesToDefault();
                        foreach (var pos in pattern.positions) {
                            Entity item = items[x + pos.x, y + pos.y];
                            // A cell rules out the placement when it is empty, or when it cannot
                            // match, has a type and cannot be exchanged. A typeless non-matching
                            // entity still passes.
                            if (item == null || (!item.canMatch && (item.type != null && !item.reshuffle.canBeExchangedForPotentialMove))) {
                                match = false;
                                break;
                            } else {
                                // Cells that need smart assignment, or can be exchanged in a
                                // reshuffle, act as wildcards: they fit any color and mark the
                                // move as potential.
                                if (item.needsSmartAssignment || item.reshuffle.canBeExchangedForPotentialMove)
                                    atLeastOneRandomOrIndestructibleTile = true;
                                else if (colorToMatch == EntityColor.None) {
                                    colorToMatch = item.color;
                                }
                                else if (item.color != colorToMatch) {
                                    match = false;
                                    break;
                                }
                                // Items without a valid spawning origin get one assigned before
                                // they are counted.
                                if (!item.spawnedByIsValid)
                                    spawner.AssignSpawnedBy(item);
                                itemCountPerSpawner[item.spawnedBy]++;
                            }
                        }
                        if (match) {
                            IntVector2 offset = new IntVector2(x, y);
                            // swipeSource is one of positions, so after a match
                            // entityTileToPattern is non-null; swipeTarget lies outside the
                            // pattern and may be empty.
                            Entity entityOtherTile = items[offset + pattern.swipeTarget];
                            Entity entityTileToPattern = items[offset + pattern.swipeSource];
                            if (entityOtherTile != null) {
                                // The target cell must be typeless, or swappable and interactable
                                // without already being a matching piece of the same color. The
                                // source cell must be typeless, or swappable and interactable.
                                if((entityOtherTile.type == null || (entityOtherTile.swappable && entityOtherTile.canInteract && (!entityOtherTile.canMatch || entityOtherTile.color != colorToMatch))) &&
                                    (entityTileToPattern.type == null || (entityTileToPattern.swappable && entityTileToPattern.canInteract))) {
                                    // Cantor pairing gives one int per ordered pair of ids: a=2,
                                    // b=3 gives (5*6)/2+2=17, while a=3, b=2 gives 18.
                                    int a = entityTileToPattern.id;
                                    int b = entityOtherTile.id;
                                    //https://en.wikipedia.org/wiki/Pairing_function
                                    int swapId = ((a + b) * (a + b + 1)) / 2 + a;
                                    if (!swipes.Contains(swapId)) {
                                        // The move goes to the spawning set that contributed most
                                        // of the pattern's cells, according to the tally above.
                                        int spawnerWithMostItemsInPattern = itemCountPerSpawner.MaxIndex();
                                        SpawningSetMoves moves = spawningSetMoves[spawnerWithMostItemsInPattern];

                                        string colorAsString = EntityColors.IntToString(colorToMatch);

                                        // The continue below also skips swipes.Add, so a later
                                        // pattern can still claim the same swap.
                                        if (colorToMatch != EntityColor.None && atLeastOneRandomOrIndestructibleTile && !spawningSets[spawnerWithMostItemsInPattern].entries.Any(t => t.definition == "o" && t.configuration == colorAsString)) {
                                            continue; //a potential move needs an 'o' of this color in the spawning set, otherwise it will not be valid later on
                                        }

                                        var move = new Move {
                                            patternIndex = i,
                                            position = offset,
                                            color = colorToMatch
                                        };

                                        // A single wildcard cell is enough to make the move
                                        // potential.
                                        if (atLeastOneRandomOrIndestructibleTile)
                                            moves.potentialMoves.Add(move);
                                        else
                                            moves.existingMoves.Add(move);
                                        swipes.Add(swapId);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return spawningSetMoves;
        }

        /// <summary>
        /// Turns a Move's patternIndex back into its shape; an index outside the table throws.
        /// </summary>
        public Pattern GetPattern(int index) {
            return patterns[index];
        }
    }
}
