/*
 * Tracks one area's main flow direction and the side to which entities step diagonally, switching
 * that side by counting steps. It keeps two counters: one advanced for real moves and one for
 * predicted moves. A simulation can therefore run ahead and then be rewound with
 * ResetDiagonalPredictions without changing the real sequence of sides. EvaluateSecondaryDirection
 * turns the chosen counter's parity into a side, and GetDiagonalPositions gives the two diagonal
 * cells in a given direction.
 */
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;

namespace PuzzleCore {
    public class TricklingArea {
        public HashSet<IntVector2> positions;
        public HashSet<Direction> directions;
        public IntBound bound;
        public Direction direction;
        public Direction reverseDirection;
        Direction secondaryDirection;
        /// <summary>
        /// Advanced by SetDiagonalDirection(true); its parity picks the side for real moves.
        /// </summary>
        int diagonalDirection;
        /// <summary>
        /// Prediction copy of the counter; ResetArea sets both counters to zero, and
        /// ResetDiagonalPredictions copies the real value here.
        /// </summary>
        int predictionDiagonalDirection;
        /// <summary>
        /// Reused on every GetDiagonalPositions call, so each call overwrites the array returned by
        /// the previous one.
        /// </summary>
        IntVector2[] possiblePosition = new IntVector2[2];

        public Direction GetSecondaryDirection(bool useDiagonalDirection) {
            if (useDiagonalDirection)
                return secondaryDirection;
            // Without alternation the side is fixed: Right for vertical flow and Down for
            // horizontal flow.
            return direction == Direction.Up || direction == Direction.Down ? Direction.Right : Direction.Down;
        }

        public void ResetArea() {
            diagonalDirection = 0;
            predictionDiagonalDirection = 0;
        }

        public void ResetDiagonalPredictions() {
            predictionDiagonalDirection = diagonalDirection;
        }

        public void EvaluateSecondaryDirection(bool actuallyMoveEntity) {
            switch (direction) {
                case Direction.Up:
                case Direction.Down:
                default:
                    // Up, Down and any unlisted direction land here: an even count gives Right and
                    // an odd count gives Left. Each SetDiagonalDirection call therefore flips the
                    // side, so counts 0, 1 and 2 give Right, Left, Right.
                    secondaryDirection = GetDiagonalDirection(actuallyMoveEntity) % 2 == 0 ? Direction.Right : Direction.Left;
                    break;
                case Direction.Left:
                case Direction.Right:
                    secondaryDirection = GetDiagonalDirection(actuallyMoveEntity) % 2 == 0 ? Direction.Down : Direction.Up;
                    break;
            }
        }

        /// <summary>
        /// Up and None fall to the default branch, which gives the two cells above pos. For pos
        /// (3,5) and Down the result is (2,4) and (4,4).
        /// </summary>
        public IntVector2[] GetDiagonalPositions(IntVector2 pos, Direction dir) {
            switch (dir) {
                case Direction.None:
                default:
                    possiblePosition[0] = new IntVector2(pos.x - 1, pos.y + 1);
                    possiblePosition[1] = new IntVector2(pos.x + 1, pos.y + 1);
                    break;
                case Direction.Down:
                    possiblePosition[0] = new IntVector2(pos.x - 1, pos.y - 1);
                    possiblePosition[1] = new IntVector2(pos.x + 1, pos.y - 1);
                    break;
                case Direction.Right:
                    possiblePosition[0] = new IntVector2(pos.x + 1, pos.y + 1);
                    possiblePosition[1] = new IntVector2(pos.x + 1, pos.y - 1);
                    break;
                case Direction.Left:
                    possiblePosition[0] = new IntVector2(pos.x - 1, pos.y + 1);
                    possiblePosition[1] = new IntVector2(pos.x - 1, pos.y - 1);
                    break;
            }
            return possiblePosition;
        }

        public int GetDiagonalDirection(bool actuallyMoveEntity) {
            return actuallyMoveEntity ? diagonalDirection : predictionDiagonalDirection;
        }

        public void SetDiagonalDirection(bool actuallyMoveEntity) {
            if (actuallyMoveEntity)
                diagonalDirection++;
            else
                predictionDiagonalDirection++;
        }

        public override string ToString() {
            return string.Format("Area :{0} -> {1}", bound, direction);
        }
    }
}
