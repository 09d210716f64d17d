/*
 * Plays automatically: each time entities settle it executes one random possible move, and it does
 * nothing when no move exists.
 */
namespace PuzzleCore
{
	class RandomAgent : Feature
	{
		[Inject]
		Grid grid;
		[Inject]
		FindMatches findMatches;
		[Inject]
		ExecuteMoveController executeMove;

		public void OnEntitiesSettled()
		{
			var moves = findMatches.FindAllPossibleMoves(grid.items);
			if(moves.Count == 0)
			{
				return;
			}
			var move = moves.Random();
			executeMove.Execute(move);
		}
	}
}
