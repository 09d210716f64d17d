/*
 * Two tracking counters for bomb gems: how many were created and triggered.
 */
namespace PuzzleCore
{
    public struct BombGemTrackingData
    {
        public int created;
        public int triggered;
    }
}
