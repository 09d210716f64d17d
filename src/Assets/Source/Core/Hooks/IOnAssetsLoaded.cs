/*
 * Hook with a parameterless callback named for loaded assets.
 */
namespace PuzzleCore
{
    public interface IOnAssetsLoaded
    {
        void OnAssetsLoaded();
    }
}
