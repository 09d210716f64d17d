/*
 * Rearranges existing swappable gems during a reshuffle so that each spawning set ends up with at
 * least its configured minimum number of available moves. Entities are bucketed by the spawning
 * set that produced them and by color. Moves are then searched per spawning set, and each
 * candidate pattern is filled by trading grid positions with entities popped from the end of the
 * matching bucket. Candidates close to spawning are held back and tried only after the others run
 * out. A first pass rejects placements that would create an immediate match; if no spawning set
 * gains any move, a second pass allows them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace PuzzleCore
{
    public class ReshuffleExistingGems : Feature
    {
        [Inject] private FindMoves findMoves;
        [Inject] private Round round;
        [Inject] private ObjectiveSystem objectiveSystem;
        [Inject] private Events events;
        [Inject] private Configuration configuration;
        [Inject] private Grid grid;
        [Inject] private FindMatches findMatches;
        [Inject] private Spawner spawner;
        [Inject] private SpawningDistances spawningDistances;

        /// <summary>
        /// Holds color pairs for each pattern cell during a trial recolor, board item first and
        /// bucket entity second, so they can be restored in reverse order.
        /// </summary>
        private List<EntityColor> preventMatchesBackup = new List<EntityColor>();
        /// <summary>
        /// Rows are spawning-set indices (entity spawnedBy) and the six columns are colors indexed
        /// by color value minus one. Entities that may not be reshuffled sit at the front of each
        /// list and movable ones at the end, where TryCreateMove pops them.
        /// </summary>
        private Matrix<List<Entity>> entitiesPerSpawningSetAndColor;
        /// <summary>
        /// Grid cells already filled by a created move in the current reshuffle; later moves may
        /// not reuse them, and this includes the second pass, because nothing clears them between
        /// passes.
        /// </summary>
        private Matrix<bool> touchedPositions;
        /// <summary>
        /// Per spawning set, the potential moves that lie too close to spawning; they are kept as a
        /// fallback.
        /// </summary>
        private List<List<FindMoves.Move>> badMoves = new List<List<FindMoves.Move>>();
        private List<FindMoves.SpawningSetMoves> moves;
        private List<EntityColor> colors;

        /// <summary>
        /// Setup must run before CollectItems so that buckets and touched cells start empty. The
        /// second CreateMoves call works on whatever the first pass left: buckets that were popped
        /// and cells that were touched stay that way. Clearing needsSmartAssignment at the end also
        /// covers bucketed entities that no move used.
        /// </summary>
        public void OnReshuffle(Matrix<Entity> items)
        {
            Setup();
            CollectItems(items);
            CreateMoves(items, true);
            if (!MovePossible())
            {
                CreateMoves(items, false);
            }
            foreach (var list in entitiesPerSpawningSetAndColor)
            {
                foreach (var entity in list)
                {
                    entity.needsSmartAssignment = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when every bucket holds fewer than three entities; three is the count
        /// the known-color branch of TryCreateMove requires.
        /// </summary>
        private bool NotEnoughOfAnyColor()
        {
            var notEnoughOfAnyColor = true;
            foreach (var list in entitiesPerSpawningSetAndColor)
            {
                if (list.Count >= 3)
                {
                    notEnoughOfAnyColor = false;
                    break;
                }
            }
            
            return notEnoughOfAnyColor;
        }

        private void CollectItems(Matrix<Entity> items)
        {
            foreach(var e in items)
            {
                if (e != null && e.swappable)
                {
                    // Only reshuffle-allowed entities are flagged for smart assignment; the flag
                    // is cleared again once an entity is placed into a move.
                    if (e.reshuffle.allowed)
                    {
                        e.needsSmartAssignment = e.reshuffle.allowed;
                    }
                    // spawnedBy selects the bucket row, so it has to be valid before the entity is
                    // bucketed.
                    if (!e.spawnedByIsValid)
                    {
                        spawner.AssignSpawnedBy(e);
                    }
                    

                    // Locked entities go to the front, so the tail holds movable ones. Example: a
                    // bucket [A] plus a locked L becomes [L, A], and popping takes A first.
                    if (e.reshuffle.allowed)
                    {
                        entitiesPerSpawningSetAndColor[e.spawnedBy, (int)e.color-1].Add(e);
                    }
                    else
                    {
                        entitiesPerSpawningSetAndColor[e.spawnedBy, (int)e.color-1].Insert(0, e);
                    }
                }
            }
        }

        private void CreateMoves(Matrix<Entity> items, bool preventMatches)
        {
            // Returns one entry per spawning set, index-aligned with
            // round.currentLevel.spawningSets and with the bucket rows.
            moves = findMoves.Find(items, round.currentLevel.spawningSets);
            ExcludeBadMoves(moves, items.size);

            for(var i = 0; i < moves.Count; i++)
            {
                var m = moves[i];
                var b = badMoves[i];

                // Each attempt removes one candidate, so both loops end once the minimum is met or
                // the candidates run out. Near-spawn candidates from badMoves are tried only after
                // the regular ones are exhausted.
                while (m.potentialMoves.Count > 0 && m.existingMoves.Count < round.currentLevel.spawningSets[i].minMoves)
                {
                    TryCreateMoveAndUpdateMoves(items, preventMatches, m.potentialMoves, m.existingMoves, i);
                }

                while (b.Count > 0 && m.existingMoves.Count < round.currentLevel.spawningSets[i].minMoves)
                {
                    TryCreateMoveAndUpdateMoves(items, preventMatches, b, m.existingMoves, i);
                }
            }
        }

        private void TryCreateMoveAndUpdateMoves(Matrix<Entity> items, bool preventMatches, List<FindMoves.Move> potentialMoves,
                                                 List<FindMoves.Move> existingMoves, int spawningSetIndex)
        {
            // The candidate is removed whether or not creation succeeds, so a failed candidate is
            // not retried in this pass.
            var randomMoveIndex = LogicRandom.Range(0, potentialMoves.Count);
            var potentialMove = potentialMoves[randomMoveIndex];
            var pattern = findMoves.GetPattern(potentialMove.patternIndex);
            if (TryCreateMove(items, preventMatches, potentialMove, pattern, spawningSetIndex))
            {
                existingMoves.Add(potentialMove);
            }
            potentialMoves.RemoveAt(randomMoveIndex);
        }

        private bool TryCreateMove(Matrix<Entity> items, bool preventMatches, FindMoves.Move potentialMove,
                                   FindMoves.Pattern pattern, int spawningSetIndex)
        {
            // When the move already names a color with at least three gems in its bucket, that
            // color is used; otherwise a color is picked from the level colors in random order.
            var moveColor = EntityColor.Random;
            if (potentialMove.color != EntityColor.None && entitiesPerSpawningSetAndColor[spawningSetIndex, (int) (potentialMove.color) - 1].Count >= 3)
            {
                var list = entitiesPerSpawningSetAndColor[spawningSetIndex, (int) (potentialMove.color) - 1];
                // PopLast later takes list[Count-1] for pattern cell 0, list[Count-2] for cell 1,
                // and so on. A locked entity already sitting in cell j is swapped into slot
                // Count-j-1, so it is popped for its own cell and stays in place.
                for (var j = 0; j < pattern.positions.Length; j++)
                {
                    var position = potentialMove.position + pattern.positions[j];
                    var entity = items[position];
                    if (!entity.reshuffle.allowed && entity != list[list.Count - j - 1])
                    {
                        var entityIndex = list.IndexOf(entity);
                        var otherEntityIndex = list.Count - j - 1;
                        list[entityIndex] = list[otherEntityIndex];
                        list[otherEntityIndex] = entity;
                    }
                }

                moveColor = potentialMove.color;
            }
            else
            {
                foreach (var candidateEntityColor in colors.Shuffle())
                {
                    var list = entitiesPerSpawningSetAndColor[spawningSetIndex, (int)candidateEntityColor - 1];
                    // A color qualifies only if the movable tail after the last locked entity is
                    // long enough. Example: five entities whose last locked one is at index 1 give
                    // 5-1-1 = 3 movable ones, enough for a three-cell pattern. With none locked,
                    // FindLastIndex returns -1 and the whole count is used.
                    if (list.Count >= pattern.positions.Length && (list.Count - (list.FindLastIndex(e => !(e.reshuffle.allowed))) - 1) >= pattern.positions.Length)
                    {
                        moveColor = candidateEntityColor;
                        break;
                    }
                }
            }

            // A move is built only for a moveColor above zero, the range that the color-minus-one
            // bucket index needs.
            if (moveColor > 0)
            {
                // Rejects the move if any of its pattern cells was filled by an earlier move in
                // this reshuffle.
                var canCreateMove = pattern.positions.All(offset => !touchedPositions[potentialMove.position + offset]);
                var list = entitiesPerSpawningSetAndColor[spawningSetIndex, (int)moveColor - 1];
                if (canCreateMove && preventMatches)
                {
                    // This is a trial run: colors are exchanged as the real placement would
                    // exchange them, checked for matches, then restored, so the board is left
                    // unchanged.
                    preventMatchesBackup.Clear();
                    var j = 0;
                    foreach (var relativeMovePosition in pattern.positions)
                    {
                        var absoluteMovePosition = potentialMove.position + relativeMovePosition;
                        var item = items[absoluteMovePosition];
                        // Pre-increment makes j run 1, 2 and so on, so pattern cell n uses
                        // list[Count-n-1], the same entity PopLast will later take for it.
                        var entity = list[list.Count - ++j];
                        preventMatchesBackup.Add(item.color);
                        preventMatchesBackup.Add(entity.color);
                        entity.color = item.color;
                        item.color = moveColor;
                    }

                    j = 0;
                    foreach (var relativeMovePosition in pattern.positions)
                    {
                        var absoluteMovePosition = potentialMove.position + relativeMovePosition;
                        var item = items[absoluteMovePosition];
                        var entity = list[list.Count - ++j];
                        // A match at either the filled cell or the displaced entity's cell cancels
                        // the move, so the placement itself does not produce a match.
                        var new_item_match = findMatches.FindMatchAtPosition(item.gridPosition, items, true, true);
                        var new_list_match = findMatches.FindMatchAtPosition(entity.gridPosition, items, true, true);
                        if (new_item_match != null || new_list_match != null)
                        {
                            canCreateMove = false;
                            break;
                        }
                    }

                    // Restores in reverse cell order, taking the entity color and then the item
                    // color, because pairs were stored as item then entity. Going in reverse
                    // undoes overlapping writes when one entity is both a pattern cell and a
                    // bucket entry.
                    j = pattern.positions.Length;
                    var k = preventMatchesBackup.Count-1;
                    for (var i = pattern.positions.Length - 1; i >= 0; i--)
                    {
                        var relativeMovePosition = pattern.positions[i];
                        var absoluteMovePosition = potentialMove.position + relativeMovePosition;
                        var item = items[absoluteMovePosition];
                        var entity = list[list.Count - j--];
                        entity.color = preventMatchesBackup[k--];
                        item .color = preventMatchesBackup[k--];
                    }

                }

                if (canCreateMove)
                {
                    foreach (var relativeMovePosition in pattern.positions)
                    {
                        var absoluteMovePosition = potentialMove.position + relativeMovePosition;
                        // The board item in the pattern cell and the popped entity trade grid
                        // positions. Both get move targets, and the grid matrix is updated at both
                        // cells.
                        var entity = list.PopLast();
                        var item = items[absoluteMovePosition];
                        item.position = item.move.target = entity.gridPosition;
                        items[entity.gridPosition] = item;
                        entity.position = entity.move.target = absoluteMovePosition;
                        items[absoluteMovePosition] = entity;
                        entity.needsSmartAssignment = false;
                        touchedPositions[absoluteMovePosition] = true;
                    }
                    return true;
                }
            }
            return false;
        }

        private bool MovePossible()
        {
            for(var i = 0; i < moves.Count; i++)
            {
                if (moves[i].existingMoves.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void Setup()
        {
            // The matrices are allocated once, sized by the spawning-set count and grid size seen
            // on the first reshuffle; later calls only clear them.
            if (!entitiesPerSpawningSetAndColor.isSet)
            {
                entitiesPerSpawningSetAndColor = new Matrix<List<Entity>>(round.currentLevel.spawningSets.Count, 6);
                touchedPositions = new Matrix<bool>(grid.size.x, grid.size.y);
            }

            if (colors == null)
            {
                // Copied from the level once and reused on later reshuffles.
                colors = round.currentLevel.colors.Clone();
            }

            for (var i = 0; i < entitiesPerSpawningSetAndColor.size.x; i++)
            {
                for (var j = 0; j < entitiesPerSpawningSetAndColor.size.y; j++)
                {
                    if (entitiesPerSpawningSetAndColor[i, j] == null)
                    {
                        entitiesPerSpawningSetAndColor[i, j] = new List<Entity>();
                    }
                    else
                    {
                        entitiesPerSpawningSetAndColor[i, j].Clear();
                    }
                }
            }
            touchedPositions.Clear();
        }

        private void ExcludeBadMoves(List<FindMoves.SpawningSetMoves> allSpawningSetMoves, IntVector2 gridSize)
        {
            for(var i = 0; i < badMoves.Count; i++)
            {
                badMoves[i].Clear();
            }

            // Grows the list to one entry per spawning set; entries that already existed were
            // cleared above.
            badMoves.EnsureAmount(allSpawningSetMoves.Count);
            for (var i = 0; i < allSpawningSetMoves.Count; i++)
            {
                var spawningSetMove = allSpawningSetMoves[i];
                var spawningSet = round.currentLevel.spawningSets[i];

                // Iterates backwards so that RemoveAt does not skip the next candidate.
                for (var j = spawningSetMove.potentialMoves.Count - 1; j >= 0; j--)
                {
                    var move = spawningSetMove.potentialMoves[j];
                    var pattern = findMoves.GetPattern(move.patternIndex);
                    // Distance is measured at the pattern centre using integer halving. Example: a
                    // pattern of size (3,2) at (4,5) is measured at (5,6).
                    var position = move.position + pattern.size / 2;
                    // Moves whose centre is at or within minMoveCreationDistance of spawning are
                    // set aside.
                    if (spawningDistances.infos[position.x, position.y].crudeDistance <= spawningSet.minMoveCreationDistance)
                    {
                        badMoves[i].Add(move);
                        spawningSetMove.potentialMoves.RemoveAt(j);
                    }
                }
            }
        }
    }
}
