/*
 * Hook receiving a field entity to initialize; it returns nothing.
 */
namespace PuzzleCore
{
    public interface IOnInitField
    {
        void OnInitField(Entity e);
    }
}
