/*
 * Hook receiving a board position and the direction confirmed there.
 */
namespace PuzzleCore
{
    public interface IOnConfirmDirection
    {
        void OnConfirmDirection(IntVector2 pos, Direction dir);
    }
}
