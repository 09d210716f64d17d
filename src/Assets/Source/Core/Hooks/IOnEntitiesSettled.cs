/*
 * Hook with a parameterless callback named for settled entities.
 */
namespace PuzzleCore
{
    public interface IOnEntitiesSettled
    {
        void OnEntitiesSettled();
    }
}
