/*
 * Two tracking counters for x-bomb gems: how many were created and triggered.
 */
namespace PuzzleCore
{
    public struct XBombGemTrackingData
    {
        public int created;
        public int triggered;
    }
}
