/*
 * Hook receiving the entity that was hit and the match responsible.
 */
namespace PuzzleCore
{
    public interface IOnHit
    {
        void OnHit(Entity subject, Match match);
    }
}
