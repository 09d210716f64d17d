/*
 * Result of a game: none yet, won, or out of moves.
 */
namespace PuzzleCore
{
    public enum GameResult
    {
        None,
        Won,
        OutOfMoves
    }
}
