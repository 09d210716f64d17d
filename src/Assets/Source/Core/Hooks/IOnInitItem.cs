/*
 * Hook receiving an item entity to initialize; it returns nothing.
 */
namespace PuzzleCore
{
    public interface IOnInitItem
    {
        void OnInitItem(Entity e);
    }
}
