/*
 * A booster list view with a setup call and a refresh call.
 */
namespace PuzzleCore
{
    public interface IBoosterListView
    {
        void Init();
        void Refresh();
    }
}
