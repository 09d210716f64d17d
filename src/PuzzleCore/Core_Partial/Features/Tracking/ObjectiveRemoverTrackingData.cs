/*
 * Two tracking counters for objective removers: how many were created and triggered.
 */
namespace PuzzleCore
{
    public struct ObjectiveRemoverTrackingData
    {
        public int created;
        public int triggered;
    }
}
