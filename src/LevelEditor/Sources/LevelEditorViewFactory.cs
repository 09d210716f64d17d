/*
 * Creates the board view through the base factory, then restores the board view's earlier local
 * position.
 */
namespace PuzzleCore
{
    public class LevelEditorViewFactory : ViewFactory
    {
        public override void CreateBoardView(IntVector2 size, Grid grid)
        {
            var boardPosition = boardView.transform.localPosition;
            base.CreateBoardView(size, grid);
            boardView.transform.localPosition = boardPosition;
        }
    }
}
