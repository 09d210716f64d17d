/*
 * Detects matches of same-colored entities in a two-dimensional entity array and searches that
 * array for moves that would create one. FindMatchAtPosition spreads from one cell through lines
 * of three or more and 2x2 blocks, marking each found entity matched and gathering them into a
 * pooled Match with a pattern per shape. The move searches temporarily swap two array cells, run
 * FindMatchAtPosition on both, restore the cells and report the swap; supergems that trigger by
 * tap or swap count as moves on their own. The fields size, items, color, match, currentEntity and
 * potentiallyMatchingEntities hold one search's state and are overwritten by the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace PuzzleCore
{
    public class FindMatches : Controller
    {
        [Inject] private Grid grid;
        [Inject] private Events events;
        [Inject] private Swapper swapper;

        private IntVector2 size;
        private IntVector2 min;
        private IntVector2 max;
        private Entity[,] items;
        private bool includeFallingItems;
        private Match match;
        private EntityColor color;
        private Entity currentEntity;
        /// <summary>
        /// Scratch list of candidate neighbors for the line or block being tested; cleared before
        /// each line and by the diagonal check of each block.
        /// </summary>
        private List<Entity> potentiallyMatchingEntities = new List<Entity>();

        private readonly IntVector2[] allDirections = { new IntVector2(1, 0), new IntVector2(0,1) , new IntVector2(-1, 0), new IntVector2(0, -1) };
        /// <summary>
        /// Each adjacent pair is tried once, from its left or lower cell, and it is that cell's
        /// entity that must pass the matchable, interactable and swappable test.
        /// </summary>
        private readonly IntVector2[] upAndRightDirection = { new IntVector2(1, 0), new IntVector2(0, 1) };
        /// <summary>
        /// Reused result list: FindAllPossibleMoves clears and refills it, so a list returned
        /// earlier changes on the next call.
        /// </summary>
        private List<PossibleMove> possibleMoves = new List<PossibleMove>();

        public bool HasPossibleMove(Entity[,] items, bool patternOnly = false)
        {
            var result = FindPossibleMove(items, patternOnly);

            if (result != null) return true;
            return false;
        }

        /// <summary>
        /// Returns the first move found, scanning by increasing y and then x; with patternOnly
        /// false a triggerable supergem is returned before any swap is tested. size is set first
        /// because CanSuperGemBeTriggered reads it.
        /// </summary>
        public PossibleMove FindPossibleMove(Entity[,] items, bool patternOnly = false)
        {
            size = new IntVector2(items.GetLength(0), items.GetLength(1));

            if (!patternOnly)
            {
                //supergems can be always triggered so we say this is a valid move
                var supergem = CanSuperGemBeTriggered(items);
                if (supergem != null)
                {
                    return supergem;
                }
            }

            for (var y = 0; y < size.y; ++y)
            {
                for (var x = 0; x < size.x; ++x)
                {
                    var pos = new IntVector2(x, y);

                    var item = items[pos.x, pos.y];
                    if (item != null && item.canMatch && item.canInteract && item.swappable)
                    {
                        foreach (var direction in upAndRightDirection)
                        {
                            var candidatePos = pos + direction;
                            if (candidatePos.x >= 0 && candidatePos.x < size.x && candidatePos.y >= 0 &&
                                candidatePos.y < size.y)
                            {
                                var candidate = items[candidatePos.x, candidatePos.y];
                                var field = grid.GetField(candidatePos);

                                if (swapper.IsSwappable(item, candidate, field))
                                {
                                    // The caller's array is changed in place for the test and
                                    // restored below; the match search reads positions from the
                                    // array, not from the entities.
                                    items[pos.x, pos.y] = candidate;
                                    items[candidatePos.x, candidatePos.y] = item;
                                    var origin = item;
                                    // The item is checked at its new cell first; only if it forms
                                    // nothing is the candidate checked at the item's old cell, and
                                    // origin names whichever matched, e.g. item (2,3) and
                                    // candidate (3,3): a match at (3,3) makes the item the origin.
                                    var foundMatch = FindMatchAtPosition(candidatePos, items, resetMatchedFlag: true);
                                    if (foundMatch == null)
                                    {
                                        origin = candidate;
                                        foundMatch = FindMatchAtPosition(pos, items, resetMatchedFlag: true);
                                    }
                                    items[pos.x, pos.y] = item;
                                    items[candidatePos.x, candidatePos.y] = candidate;

                                    if (foundMatch != null)
                                    {
                                        return new PossibleMove()
                                        {
                                            origin = origin,
                                            target = origin == item ? candidate : item

                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public List<PossibleMove> FindAllPossibleMoves(Entity[,] items)
        {
            possibleMoves.Clear();
            size = new IntVector2(items.GetLength(0), items.GetLength(1));

            FindAllPossibleSupergemMoves(items, possibleMoves);

            for (var y = 0; y < size.y; ++y)
            {
                for (var x = 0; x < size.x; ++x)
                {
                    var pos = new IntVector2(x, y);

                    var item = items[pos.x, pos.y];
                    if (item != null && item.canMatch && item.canInteract && item.swappable)
                    {
                        foreach (var direction in upAndRightDirection)
                        {
                            var candidatePos = pos + direction;
                            if (candidatePos.x >= 0 && candidatePos.x < size.x && candidatePos.y >= 0 &&
                                candidatePos.y < size.y)
                            {
                                var candidate = items[candidatePos.x, candidatePos.y];
                                var field = grid.GetField(candidatePos);

                                if (swapper.IsSwappable(item, candidate, field))
                                {
                                    items[pos.x, pos.y] = candidate;
                                    items[candidatePos.x, candidatePos.y] = item;
                                    var match1 = FindMatchAtPosition(candidatePos, items, resetMatchedFlag: true);
                                    // Both cells are checked; resetMatchedFlag clears the flags
                                    // set by the first search so the second can reach the same
                                    // entities again.
                                    var match2 = FindMatchAtPosition(pos, items, resetMatchedFlag: true);
                                    items[pos.x, pos.y] = item;
                                    items[candidatePos.x, candidatePos.y] = candidate;

                                    if (match1 != null || match2 != null)
                                    {
                                        // Origin is the item when its new cell matched, otherwise
                                        // the candidate; match0 is the match at the item's new
                                        // cell and match1 the one at the candidate's new cell.
                                        possibleMoves.Add(new PossibleMove()
                                        {
                                            origin = match1 != null ? item : candidate,
                                            target = match1 != null ? candidate : item,
                                            match0 =  match1,
                                            match1 = match2
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return possibleMoves;
        }

        /// <summary>
        /// Returns the first entity in scan order that triggers by double tapping, with no target,
        /// or that triggers by swapping and has a neighbor in any of four directions that is
        /// interactable, swappable and accepted by ValidSwapPossible. Neighbors come from the
        /// item's own gridPosition, so that must agree with its array cell.
        /// </summary>
        private PossibleMove CanSuperGemBeTriggered(Entity[,] items)
        {
            for (int y = 0; y < size.y; ++y)
            {
                for (int x = 0; x < size.x; ++x)
                {
                    var item = items[x, y];

                    if (item != null)
                    {
                        if (item.triggerByDoubleTapping)
                        {
                            return new PossibleMove()
                            {
                                origin = item,
                                target = null
                            };
                        }

                        if (item.triggerBySwapping)
                        {
                            foreach (var direction in allDirections)
                            {
                                var candidate = item.gridPosition + direction;
                                if (candidate.x >= 0 && candidate.x < size.x && candidate.y >= 0 &&
                                    candidate.y < size.y)
                                {
                                    var candidateItem = items[candidate.x, candidate.y];
                                    if (candidateItem != null && candidateItem.canInteract && candidateItem.swappable && ValidSwapPossible(item, candidateItem))
                                    {
                                        return new PossibleMove()
                                        {
                                            origin = item,
                                            target = candidateItem
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds one move per accepted neighbor of every swap-triggered entity, so up to four per
        /// entity; double-tap triggers are not collected here.
        /// </summary>
        private void FindAllPossibleSupergemMoves(Entity[,] items, List<PossibleMove> possibleMoves)
        {
            for (int y = 0; y < size.y; ++y)
            {
                for (int x = 0; x < size.x; ++x)
                {
                    var item = items[x, y];

                    if (item != null && item.triggerBySwapping)
                    {
                        foreach (var direction in allDirections)
                        {
                            var candidate = item.gridPosition + direction;
                            if (candidate.x >= 0 && candidate.x < size.x && candidate.y >= 0 &&
                                candidate.y < size.y)
                            {
                                var candidateItem = items[candidate.x, candidate.y];
                                if (candidateItem != null && candidateItem.canInteract && candidateItem.swappable && ValidSwapPossible(item, candidateItem))
                                {
                                    possibleMoves.Add( new PossibleMove()
                                    {
                                        origin = item,
                                        target = candidateItem
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fakes an active swap with the neighbor so the event check sees the pair as swapping,
        /// then restores the previous swap flag and partner.
        /// </summary>
        private bool ValidSwapPossible(Entity item, Entity neighborItem)
        {
            var old1 = item.swap.active;
            var old1partner = item.swap.partner;
            item.swap.active = true;
            item.swap.partner = neighborItem;


            var result = events.CheckForValidTriggerBySwapping(item);

            item.swap.active = old1;
            item.swap.partner = old1partner;

            return result;
        }

        /// <summary>
        /// Returns null for a position outside the array, or when the starting entity is missing,
        /// not matchable, doomed, already matched, or moving while includeFallingItems is false;
        /// otherwise returns the pooled Match, or null when no line or block forms.
        /// </summary>
        public Match FindMatchAtPosition(IntVector2 pos, Entity[,] items, bool includeFallingItems = false,
            bool resetMatchedFlag = false)
        {
            size = new IntVector2(items.GetLength(0), items.GetLength(1));
            if (pos.x < 0 || pos.x >= size.x || pos.y < 0 || pos.y >= size.y) return null;

            min = new IntVector2(0, 0);
            max = new IntVector2(size.x - 1, size.y - 1);

            this.items = items;
            this.includeFallingItems = includeFallingItems;

            match = null;

            // Every entity's predictedPosition is set to its current array cell, so the search
            // follows the array layout, including cells swapped for a hypothetical move.
            for (var px = 0; px < size.x; ++px)
            for (var py = 0; py < size.y; ++py)
            {
                var item = items[px, py];
                if (item != null)
                {
                    item.predictedPosition = new IntVector2(px, py);
                }
            }

            var entity = items[pos.x, pos.y];
            if (entity != null && entity.canMatch && !entity.willBeDestroyed && !entity.matched)
            {
                if (!entity.move.active || includeFallingItems)
                {
                    // The starting entity's color is the only color that can join this match.
                    color = entity.color;
                    Search(pos);

                    if (match != null)
                    {
                        // The starting entity is added explicitly because AddToMatch only adds the
                        // neighbors it finds.
                        match.EnsureEntity(entity);
                        match.UpdateStatistic();

                        if (resetMatchedFlag)
                        {
                            // Without this reset the matched flags would persist and stop later
                            // searches from starting at or adding these entities.
                            foreach (var e in match.entities) e.matched = false;
                        }
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Tests a horizontal line, a vertical line and a 2x2 block around pos, then recurses from
        /// each entity newly added, skipping the line direction already scanned: one in the same
        /// row only searches vertically, one in the same column only horizontally. Matched flags
        /// end the recursion, since AddToMatch returns only entities not matched before, e.g. a row
        /// (1,2),(2,2),(3,2) found from (2,2) leads to vertical searches from (1,2) and (3,2).
        /// </summary>
        void Search(IntVector2 pos, bool horizontally = true, bool vertically = true, bool block = true)
        {
            var matchedEntities = ListPool<Entity>.Create();
            currentEntity = items[pos.x, pos.y];

            if (horizontally)
            {
                SearchForLine(matchedEntities, pos, IntVector2.left, IntVector2.right);
            }

            if (vertically)
            {
                SearchForLine(matchedEntities, pos, IntVector2.down, IntVector2.up);
            }

            if (block)
            {
                SearchForBlock(matchedEntities, pos);
            }

            foreach (var entity in matchedEntities)
            {
                var nextPos = entity.predictedPosition;
                var nextHorizontally = nextPos.y != pos.y;
                var nextVertically = nextPos.x != pos.x;
                Search(nextPos, nextHorizontally, nextVertically);
            }

            ListPool<Entity>.Release(matchedEntities);
        }

        private void SearchForLine(List<Entity> matchedEntities, IntVector2 pos, IntVector2 directionA, IntVector2 directionB)
        {
            potentiallyMatchingEntities.Clear();
            SearchInDirection(pos, directionA);
            SearchInDirection(pos, directionB);
            // Two neighbors plus the current entity make the minimum line of three.
            if (potentiallyMatchingEntities.Count >= 2)
                AddToMatch(matchedEntities, Match.Pattern.Type.Line, directionA);
        }

        /// <summary>
        /// Steps from pos until the grid edge or the first cell that fails CheckMatch; each passing
        /// cell is added as a candidate.
        /// </summary>
        void SearchInDirection(IntVector2 pos, IntVector2 delta)
        {
            do
            {
                pos += delta;
            } while (pos.x >= 0 && pos.x < size.x && pos.y >= 0 && pos.y < size.y && CheckMatch(pos.x, pos.y));
        }

        /// <summary>
        /// Tries the four 2x2 squares that contain p, stopping at the first complete one; each
        /// diagonal check clears the candidate list so only that square's three neighbors remain,
        /// e.g. p (2,2) first tries (1,1), (1,2) and (2,1).
        /// </summary>
        void SearchForBlock(List<Entity> matchedEntities, IntVector2 p)
        {
            if ((p.x > min.x && p.y > min.y &&
                 CheckMatch(p.x - 1, p.y - 1, true) && CheckMatch(p.x - 1, p.y) && CheckMatch(p.x, p.y - 1)) ||
                (p.x < max.x && p.y > min.y &&
                 CheckMatch(p.x + 1, p.y - 1, true) && CheckMatch(p.x + 1, p.y) && CheckMatch(p.x, p.y - 1)) ||
                (p.x > min.x && p.y < max.y &&
                 CheckMatch(p.x - 1, p.y + 1, true) && CheckMatch(p.x - 1, p.y) && CheckMatch(p.x, p.y + 1)) ||
                (p.x < max.x && p.y < max.y &&
                 CheckMatch(p.x + 1, p.y + 1, true) && CheckMatch(p.x + 1, p.y) && CheckMatch(p.x, p.y + 1)))
            {
                AddToMatch(matchedEntities, Match.Pattern.Type.Block);
            }
        }

        /// <summary>
        /// Creates the Match from the pool on first use, adds candidates not yet matched and marks
        /// them, then records a pattern whose count includes the current entity and whose pos is
        /// the grid cell of the entity with the smallest x + y, e.g. line (1,2),(2,2),(3,2) gives
        /// count 3 at (1,2).
        /// </summary>
        private void AddToMatch(List<Entity> matchedEntities, Match.Pattern.Type type, IntVector2 searchDirection = default(IntVector2))
        {
            if (match == null) match = Pool<Match>.Create();

            foreach (var e in potentiallyMatchingEntities)
            {
                if( !e.matched )
                {
                    match.AddEntity(e);
                    matchedEntities.Add(e);
                    e.matched = true;
                }
            }

            potentiallyMatchingEntities.Add(currentEntity);

            // A search along x, as for horizontal lines, gives direction 1; vertical lines and
            // blocks, which pass no direction, give 0.
            var lineDirection = (Match.Pattern.LineDirection)(Math.Abs(searchDirection.x) == 1 ? 1 : 0);
            match.patterns.Ensure(
                new Match.Pattern() { pos = potentiallyMatchingEntities.MinBy( (a) => a.position.x + a.position.y ).gridPosition,
                    type = type, lineDirection = lineDirection , count = potentiallyMatchingEntities.Count});
        }

        /// <summary>
        /// A cell matches when it holds a matchable entity of the search color that is not moving,
        /// or is moving with includeFallingItems set; clear empties the candidate list before
        /// adding it.
        /// </summary>
        bool CheckMatch(int x, int y, bool clear = false)
        {
            var item = items[x, y];
            if (item != null && item.color == color && item.canMatch)
            {
                if (!item.move.active || includeFallingItems)
                {
                    if (clear) potentiallyMatchingEntities.Clear();

                    potentiallyMatchingEntities.Add(item);
                    return true;
                }
            }

            return false;
        }
    }
}
