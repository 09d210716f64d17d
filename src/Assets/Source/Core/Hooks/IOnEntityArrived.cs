/*
 * Hook receiving the entity that arrived; it returns nothing.
 */
namespace PuzzleCore
{
    public interface IOnEntityArrived
    {
        void OnEntityArrived(Entity e);
    }
}
