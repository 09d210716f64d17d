/*
 * Plain outcome of a finished game: whether it was won, and a move count.
 */
namespace PuzzleCore {
    public class CoreGameResult {
        public bool didWin;
        public int moves;
    }
}
