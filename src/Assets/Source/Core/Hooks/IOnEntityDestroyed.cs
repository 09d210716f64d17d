/*
 * Hook receiving a destroyed entity; Box, Chain and Ice define matching methods.
 */
namespace PuzzleCore
{
    public interface IOnEntityDestroyed
    {
        void OnEntityDestroyed(Entity destroyed);
    }
}
