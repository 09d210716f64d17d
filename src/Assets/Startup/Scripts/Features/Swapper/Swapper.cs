/*
 * Turns touch input into swaps or taps, and decides which arriving entities form matches. A drag
 * past a threshold from a swappable entity yields one swap along the dominant axis, which is
 * validated and handed to ExecuteMoveController. When entities arrive, matches are collected and
 * each valid swap pair is counted once as a move. Swapped entities without a match are sent back
 * to their origin. A double tap on a tap-triggered entity counts as a move and fires a trigger
 * event directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace PuzzleCore
{
    public class Swapper : Feature
    {
        [Inject] private Grid grid;
        [Inject] private Round round;
        [Inject] private BoardView boardView;
        [Inject] private Events events;
        [Inject] private ExecuteMoveController executeMove;
        [Inject] private FindMatches findMatches;
        [Inject] private Pool pool;
        [Inject] private ReshuffleSystem reshuffleSystem;
        [Inject] private LevelEditor levelEditor;

        /// <summary>
        /// Seconds within which a second tap on the same entity counts as a double tap.
        /// </summary>
        private const float doubleTapInterval = 0.5f;
        /// <summary>
        /// Board-local distance that a drag must exceed on one axis before a swap is attempted.
        /// </summary>
        private const float dragThreshold = 0.25f;

        public List<Match> matches = new List<Match>();

        /// <summary>
        /// Id of the touch that started on a swappable entity; -1 means no swap drag is being
        /// tracked.
        /// </summary>
        private int touchId = -1;
        private Vector3 touchStartPos;
        private float touchTime;
        private Entity lastTapEntity;
        /// <summary>
        /// Counts swaps confirmed during the current arrival pass and is reset at the start of each
        /// pass.
        /// </summary>
        private int validSwaps;

        private List<Entity> validSwappedEntities = new List<Entity>();
        /// <summary>
        /// Entities of the last cascade match that are flagged as possible spawn positions.
        /// </summary>
        private List<Entity> possibleSuperGemPosition = new List<Entity>();
        private List<Entity> entitiesToRevertSwaps = new List<Entity>();

        public void OnLevelEnded()
        {
            matches.Clear();
            validSwappedEntities.Clear();
            possibleSuperGemPosition.Clear();
        }

        public void OnProcessInput()
        {
            // Input is ignored when not playing, or when no moves are left while availableMoves is
            // positive, unless running in the level editor scene.
            if (!round.playing || (round.movesLeft <= 0 && round.availableMoves > 0 && !levelEditor.runningInEditorScene)) return;
            
            foreach (var touch in TouchInput.touches)
            {
                var worldPos = boardView.boardCamera.ScreenToWorldPoint(touch.position);
                var localPos = boardView.transform.InverseTransformPoint(worldPos);

                if (touch.phase == TouchPhase.Began)
                {
                    IntVector2 intPos = IntVector2.zero;
                    if (grid.IsValidPosition(localPos, ref intPos))
                    {
                        events.Touch(intPos);
                        var entity = grid.GetItem(intPos);

                        if (entity != null && entity.canInteract)
                        {
                            var regularTap = true;

                            if (entity.swappable)
                            {
                                touchId = touch.id;
                                touchStartPos = localPos;
                            }

                            if (entity.triggerByDoubleTapping && !entity.triggered)
                            {
                                // A second tap on the same entity within doubleTapInterval counts
                                // a move and fires the tap trigger instead of a regular tap.
                                if (Engine.time < touchTime + doubleTapInterval && entity == lastTapEntity)
                                {
                                    round.movesMade++;
                                    round.turn++;
                                    events.MoveMade();

                                    entity.triggered = true;
                                    Match match = new Match() {type = Match.Type.TriggerByTap, activeEntity = entity};
                                    HitContext context = new HitContext() {match = match};
                                    events.Trigger(entity, TriggerType.Tap, ref context);
                                    regularTap = false;
                                }
                                else
                                {
                                    // A first tap, a late tap or a tap on a different entity opens
                                    // a new double-tap window.
                                    touchTime = Engine.time;
                                    lastTapEntity = entity;
                                }
                            }

                            if (regularTap)
                            {
                                events.Tap(entity);
                            }
                        }
                    }
                }
                else if (touch.phase == TouchPhase.Moved && touchId == touch.id)
                {
                    var delta = localPos - touchStartPos;
                    var dX = Mathf.Abs(delta.x);
                    var dY = Mathf.Abs(delta.y);

                    // Resetting touchId after one swap means a single drag triggers at most one
                    // swap.
                    if (dX > dragThreshold || dY > dragThreshold)
                    {
                        ComputeInputCoordinates(delta, dX, dY);
                        touchId = -1;
                    }
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    touchId = -1;
                }
            }
        }

        private void ComputeInputCoordinates(Vector3 delta, float deltaX, float deltaY)
        {
            // The start cell is the rounded start position. Example: a start of (2.1, 3.4) with a
            // delta of (0.3, -0.1) gives dX > dY, so the swap goes from (2,3) to (3,3). Equal
            // deltas choose the vertical direction.
            var fromX = (int) System.Math.Round(touchStartPos.x);
            var fromY = (int) System.Math.Round(touchStartPos.y);

            if (deltaX > deltaY)
            {
                var toX = delta.x > 0 ? fromX + 1 : fromX - 1;
                Swap(fromX, fromY, toX, fromY);
            }
            else
            {
                var toY = delta.y > 0 ? fromY + 1 : fromY - 1;
                Swap(fromX, fromY, fromX, toY);
            }
        }

        private void Swap(int fromX, int fromY, int toX, int toY)
        {
            var from = new IntVector2(fromX, fromY);
            var to = new IntVector2(toX, toY);

            var a = grid.GetItemIfValid(from);
            var b = grid.GetItemIfValid(to);

            var valid = false;
            // Both cells must lie inside the grid; otherwise the swap is invalid and only the
            // not-swappable event is raised.
            if (fromX >= 0 && fromX < grid.size.x &&
                fromY >= 0 && fromY < grid.size.y &&
                toX >= 0 && toX < grid.size.x &&
                toY >= 0 && toY < grid.size.y)
            {
                var field = grid.GetField(to);
                valid = IsSwappable(a, b, field);
            }

            if (valid)
            {
                this.executeMove.ExecuteSwap(a, b, from, to);
            }
            else
            {
                events.ShowEntityIsNotSwappableTo(a, to);
            }
        }

        public bool IsSwappable(Entity a, Entity b, Entity targetField)
        {
            // && binds tighter than ||, so an event handler that approves the swap overrides every
            // other check. Otherwise the target field must not block, and both entities must be
            // interactive, swappable and not already moving.
            return events.CheckForValidSwap(a, b, targetField) ||
                   !(targetField != null && targetField.blocking) &&
                   a != null && a.canInteract && a.swappable && !a.move.active &&
                   b != null && b.canInteract && b.swappable && !b.move.active;
        }

        public List<Match> OnProcessArrivingEntities(List<Entity> arrivingEntities)
        {
            validSwaps = 0;
            matches.Clear();

            foreach (var e in arrivingEntities)
            {
                // A swapped entity that triggers on swapping and passes the event check produces a
                // trigger match instead of a regular match search.
                if (e.swap.active && e.triggerBySwapping && events.CheckForValidTriggerBySwapping(e))
                {
                    matches.Add(new Match() {type = Match.Type.TriggerBySwap, activeEntity = e});
                    MarkSwapAsValid(e);
                }
                else
                {
                    var match = findMatches.FindMatchAtPosition((IntVector2)e.position, grid.items, false);

                    if (match != null)
                    {
                        if (e.swap.active)
                        {
                            match.type = Match.Type.Swap;
                            match.activeEntity = e;
                        }
                        else
                        {
                            // Arrivals that were not swapped form cascade matches.
                            // possibleSuperGemPosition is cleared for each cascade match, so it
                            // ends up holding only the last one's candidates.
                            match.type = Match.Type.Cascade;
                            possibleSuperGemPosition.Clear();

                            foreach (var me in match.entities)
                            {
                                if (me.possibleSpawnPosition)
                                {
                                    possibleSuperGemPosition.Add(me);
                                }
                            }

                            match.activeEntity = e;
                        }
                        
                        matches.Add(match);
                        MarkSwapAsValid(e);
                    }
                }

                // A placeholder swap partner is destroyed and its origin cell is emptied.
                if (e.swap.active && e.swap.partner.type == EntityType.Placeholder)
                {
                    pool.DestroyEntity(e.swap.partner);
                    grid.items[e.swap.from.x, e.swap.from.y] = null;
                }
            }

            // validSwappedEntities holds each valid swap as a pair, so Count/2 is the number of
            // moves. Example: one swap [a, b] adds one move.
            round.movesMade += validSwappedEntities.Count / 2;
            round.turn += validSwappedEntities.Count / 2;

            if (validSwappedEntities.Count >= 2)
            {
                events.MoveMade();
                round.ShowMoves();
            }

            entitiesToRevertSwaps.Clear();
            foreach (var e in arrivingEntities)
            {
                // Swapped entities without a valid swap are queued for reverting; all others are
                // reported as arrived.
                if (e.swap.active && !validSwappedEntities.Contains(e))
                {
                    entitiesToRevertSwaps.Add(e);
                }
                else
                {
                    events.EntityArrived(e);
                }
            }
            
            foreach (var e in entitiesToRevertSwaps)
            {
                // An entity moves back only when its partner is also being reverted or its origin
                // cell is empty.
                if (entitiesToRevertSwaps.Contains(e.swap.partner) || grid.GetItem(e.swap.from) == null)
                {
                    e.Move(e.move.target, e.swap.from, -1);
                }
            }
            validSwappedEntities.Clear();

            return matches;
        }

        private void MarkSwapAsValid(Entity e)
        {
            // Checking e prevents counting the same swap twice: when both partners match, the
            // first call adds both, so the second call is skipped.
            if (e.swap.active && !validSwappedEntities.Contains(e))
            {
                validSwappedEntities.Add(e);
                validSwappedEntities.Add(e.swap.partner);
                validSwaps++;
                executeMove.ConfirmValidMove();
            }
        }
    }
}
