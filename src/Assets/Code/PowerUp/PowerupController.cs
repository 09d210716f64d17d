/*
 * Spawns a power-up on the board. After half a second the entity flies from an off-board start
 * cell to a cell chosen by FindSpawningPosition, taking 0.2 s. On landing, the item at the
 * subject's move target is hit if it is hittable and destructible, or pushed otherwise. The
 * subject then goes back to the item layer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace PuzzleCore
{
	public class PowerupController : Controller
	{
		[Inject] private Pool pool;
		[Inject] private Grid grid;
		[Inject] private HitEntity hitEntity;
		[Inject] private Events events;

		public readonly IntVector2 StartPosition = new IntVector2(-3, 1);
		public readonly IntVector2 SpawnPosition = new IntVector2(-100, -100);

		public void SpawnPowerUpOnBoard(Entity subject)
		{
			subject.After(0.5f, e =>
			{
				var spawningPosition = FindSpawningPosition();
				var spawnTime = 0.2f;
				e.Move(StartPosition, spawningPosition.gridPosition, spawnTime);
				// Stays on the flying layer during the flight and is set back to the item layer
				// once spawnTime has passed.
				grid.SetEntityLayer(e, Layer.Flying);

				e.After(spawnTime, _ =>
				{
					var item = grid.GetItem(subject.move.target);
					if (item != null)
					{
						if (item.canBeHit && item.destructable)
						{
							hitEntity.Hit(item, 1, 0f);
						}
						else
						{
							events.PushItem(item, null);
						}
					}
					grid.SetEntityLayer(subject, Layer.Item);
				});
			});
		}

		/// <summary>
		/// Candidates are entities marked possibleSpawnPosition whose cell holds nothing blocking.
		/// The score is the number of swappable, interactive neighbour items, doubled when the
		/// candidate is not moving; three such neighbours give 6 when still and 3 when moving.
		/// </summary>
		private Entity FindSpawningPosition()
		{
			var possiblePositions = new List<Entity>();
			// Starting at 0 lets candidates with no usable neighbours tie in and be kept when
			// nothing scores higher.
			var highestScoring = 0;
			foreach(var e in pool)
			{
				if(e.possibleSpawnPosition && !grid.GetEntitiesAtPosition(e.gridPosition).Any(b => b.blocking))
				{
					var position = e.gridPosition;
					var itemSpace = 0;
					foreach(var direction in grid.allDirections)
					{
						var item = grid.GetItemIfValid(position + direction);
						if(item != null && item.swappable && item.canInteract)
						{
							itemSpace++;
						}
					}
					var score = (e.move.active ? 1: 2) * itemSpace;
					if(score > highestScoring)
					{
						possiblePositions.Clear();
						possiblePositions.Add(e);
						highestScoring = score;
					}
					else if(score == highestScoring)
					{
						possiblePositions.Add(e);
					}
				}
			}
			// One of the equally best candidates is chosen at random.
			return possiblePositions.Random();
		}
	}
}
