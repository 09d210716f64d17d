/*
 * Plays a move automatically whenever entities settle. It asks for every possible move on the
 * grid, scores each one by the entities its matches would affect, and executes the highest scoring
 * move. When no move exists, it logs the serialized item and cover layers and does not move.
 */
using System.Linq;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class SimpleAgent : Feature
	{
		[Inject]
		Grid grid;
		[Inject]
		FindMatches findMatches;
		[Inject]
		ExecuteMoveController executeMove;
		[Inject]
		Round round;
		[Inject]
		LevelEditorLevels levelEditorLevels;


		public void OnEntitiesSettled()
		{
			var moves = findMatches.FindAllPossibleMoves(grid.items);
			if (moves.Count == 0)
			{
				moves = findMatches.FindAllPossibleMoves(grid.items);
				Log.Warning("Couldn't find a possible move.\nItems:\n" +
					string.Join("\n", levelEditorLevels.SerializeLayer(grid.items, grid.size.x, grid.size.y)) + 
					"\nCovers:\n" +
					string.Join("\n", levelEditorLevels.SerializeLayer(grid.covers, grid.size.x, grid.size.y)));
				return;
			}

			ScoreMoves(moves);

			// Scores accumulate on the move objects during ScoreMoves, so a move scoring 110 is
			// executed over one scoring 100.
			var maxMove = moves.MaxBy(a => a.score);
			executeMove.Execute(maxMove);
		}

		private void ScoreMoves(List<PossibleMove> moves)
		{
			foreach (var move in moves)
			{
				if (move.match0 != null)
				{
					ScoreMatch(move, move.match0);
				}

				if (move.match1 != null)
				{
					ScoreMatch(move, move.match1);
				}
			}
		}

		private void ScoreMatch(PossibleMove move, Match match)
		{
			foreach (var entity in match.entities)
			{
				// The origin entity ends up in the target's cell, so its position after the move
				// is the target's grid position rather than its own.
				var pos = entity == move.origin ? move.target.gridPosition : entity.gridPosition;
				foreach (var field in grid.GetEntitiesAtPosition(pos))
				{
					ScoreEntity(move, field);
				}

				foreach (var direction in grid.allDirections)
				{
					var neighbor = grid.GetLowestEntityIfValid(pos);
					if (neighbor != null && neighbor.hittableByNeighbors)
					{
						ScoreEntity(move, neighbor);
					}
				}
				
			}
		}

		private void ScoreEntity(PossibleMove move, Entity e)
		{
			// The entity's objectiveType, or its type when that is null, is compared against
			// objectives that are still unfinished, and a hit adds 100. Otherwise a blocking
			// entity adds 10, so one objective hit outweighs one blocker hit.
			if(round.objectiveProgress.Any(a => a.type == (e.objectiveType ?? e.type) && a.currentAmount < a.targetAmount))
			{
				move.score += 100;
			}else if (e.blocking)
			{
				move.score += 10;
			}
		}
	}
}
