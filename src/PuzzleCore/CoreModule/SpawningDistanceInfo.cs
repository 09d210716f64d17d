/*
 * A spawner with its crude distance and a turn count.
 */
namespace PuzzleCore
{
    public struct SpawningDistanceInfo
    {
        public Entity spawner;
        public int crudeDistance;
        public int turns;
    }
}
