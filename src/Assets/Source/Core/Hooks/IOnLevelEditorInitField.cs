/*
 * Editor hook receiving a field entity during level editor setup.
 */
namespace PuzzleCore
{
    public interface IOnLevelEditorInitField
    {
        void OnLevelEditorInitField(Entity e);
    }
}
