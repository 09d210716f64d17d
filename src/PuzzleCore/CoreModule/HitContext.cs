/*
 * Data passed with a hit: the match, triggering entity and a spreading flag.
 */
namespace PuzzleCore
{
    public struct HitContext
    {
        public Match match;
        public Entity triggeredBy;
        public bool speadingFieldsShouldSpread;
    }
}
