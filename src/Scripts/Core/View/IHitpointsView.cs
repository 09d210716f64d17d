/*
 * Contract for views that show hitpoints and animate changes to them.
 */
namespace PuzzleCore
{
    public interface IHitpointsView
    {
        bool isDestroying { get; }
        void SetHitpoints(int hitpoints);
        void AnimateHitpoints(int index, bool destructable, Match match);
    }
}
