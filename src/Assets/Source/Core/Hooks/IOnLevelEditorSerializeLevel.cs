/*
 * Editor hook receiving the level while it is being serialized.
 */
namespace PuzzleCore
{
    public interface IOnLevelEditorSerializeLevel
    {
        void OnLevelEditorSerializeLevel(Level level);
    }
}
