/*
 * Shooter state: integer direction vector and index of its current point.
 */
namespace PuzzleCore
{
    public struct ShooterComponent
    {
        public IntVector2 direction;
        public int currentPoint;
    }
}
