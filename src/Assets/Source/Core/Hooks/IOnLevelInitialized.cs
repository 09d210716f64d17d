/*
 * Parameterless hook; Box and Ice use it to lock covered items.
 */
namespace PuzzleCore
{
    public interface IOnLevelInitialized
    {
        void OnLevelInitialized();
    }
}
