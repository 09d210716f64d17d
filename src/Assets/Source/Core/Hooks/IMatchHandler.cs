/*
 * Hook receiving a match and the entity that match replaces.
 */
namespace PuzzleCore
{
    public interface IMatchHandler
    {
        void HandleMatch(Entity entityToReplace, Match match);
    }
}
