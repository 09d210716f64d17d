/*
 * Lists moves for special pieces on the grid. An interactable piece triggered by double tapping
 * gives one move at its position. A piece triggered by swapping gives one move per neighbour that
 * is in bounds, interactable and swappable, and whose swap the event check accepts.
 * ValidSwapPossible gets that answer by briefly staging the swap on the piece. The returned list
 * is reused and cleared on each call.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public class FindSupergemMoves : Controller
    {
        [Inject] Events events;
        [Inject] Configuration configuration;
        [Inject] Round round;
        [Inject] Spawner spawner;

        public struct Move
        {
            public IntVector2 position;
            /// <summary>
            /// Left at the zero default for double-tap moves; for swap moves it points from
            /// position to the neighbour.
            /// </summary>
            public IntVector2 direction;

            public override string ToString()
            {
                return "SuperGemMove - position: " + position + ", direction: " + direction + " ";
            }
        }

        /// <summary>
        /// Offsets to the four orthogonal neighbours, tried in this order, which fixes the order of
        /// swap moves for each piece.
        /// </summary>
        readonly IntVector2[] allDirections = { IntVector2.right, IntVector2.down, IntVector2.left, IntVector2.up };

        List<Move> moves = new List<Move>();

        public List<Move> Find(Matrix<Entity> items)
        {
            moves.Clear();

            for (int y = 0; y < items.size.y; y++)
            {
                for (int x = 0; x < items.size.x; x++)
                {
                    Entity item = items[x, y];
                    if (item != null && item.canInteract)
                    {
                        if (item.triggerByDoubleTapping)
                        {
                            Move move = new Move()
                            {
                                position = item.gridPosition,
                            };
                            moves.Add(move);
                        }
                        else if (item.triggerBySwapping)
                        {
                            foreach (var direction in allDirections)
                            {
                                IntVector2 gridPosition = item.gridPosition + direction;
                                // Skips neighbours outside the grid, for example direction left at
                                // x 0.
                                if (gridPosition.x >= 0 && gridPosition.x < items.size.x && gridPosition.y >= 0 && gridPosition.y < items.size.y)
                                {
                                    Entity neighborItem = items[gridPosition.x, gridPosition.y];
                                    if (neighborItem != null && neighborItem.canInteract  && neighborItem.swappable && ValidSwapPossible(item, neighborItem))
                                    {
                                        Move move = new Move()
                                        {
                                            position = item.gridPosition,
                                            direction = direction
                                        };
                                        moves.Add(move);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return moves;

        }

        /// <summary>
        /// Marks the swap as active with the neighbour as partner and asks the event check. It then
        /// restores both saved fields, so the piece's swap state is unchanged after the call; the
        /// restore has to come after the check.
        /// </summary>
        bool ValidSwapPossible(Entity item, Entity neighborItem)
        {
            bool active = item.swap.active;
            Entity partner = item.swap.partner;
            item.swap.active = true;
            item.swap.partner = neighborItem;
            bool valid = events.CheckForValidTriggerBySwapping(item);
            item.swap.active = active;
            item.swap.partner = partner;
            return valid;
        }
    }
}
