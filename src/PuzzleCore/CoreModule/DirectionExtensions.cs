/*
 * Converts a direction to unit grid offsets with y pointing up: Right gives (1,0), Down gives
 * (0,-1), and None gives (0,0).
 */
namespace PuzzleCore
{
    public static class DirectionExtensions
    {
        public static int DirToX(this Direction dir)
        {
            return dir == Direction.Right ? 1 : dir == Direction.Left ? -1 : 0;
        }

        public static int DirToY(this Direction dir)
        {
            return dir == Direction.Up ? 1 : dir == Direction.Down ? -1 : 0;
        }

        public static IntVector2 DirToVector2(this Direction dir)
        {
            return new IntVector2(dir.DirToX(), dir.DirToY());
        }
    }
}
