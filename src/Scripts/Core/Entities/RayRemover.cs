/*
 * Creates a RayRemover item for small matches that contain a block, and when it is triggered sends
 * a ray of explosions in one direction. Execute takes the direction from the swap that fired it,
 * or from a shuffled set of open neighbours. ExlodeNextField then steps one cell every 0.1 seconds
 * through the delayed action system. It stops when it leaves the grid or reaches a blocking field
 * that cannot be hit.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	class RayRemover : Feature
	{
		[Inject]
		Pool pool;

		[Inject]
		Round round;

		[Inject]
		Explosions explosions;

		[Inject]
		HitEntity hitEntity;

		[Inject]
		ViewFactory viewFactory;

		[Inject]
		Sounds sounds;

		[Inject]
		DelayedActionSystem delayedAction;

		[Inject]
		Grid grid;

		/// <summary>
		/// Execute shuffles this list in place, so its order carries over from one call to the
		/// next.
		/// </summary>
		List<IntVector2> possibleDirections = new List<IntVector2> {
			new IntVector2(1, 0),
			new IntVector2(0, 1),
			new IntVector2(-1, 0),
			new IntVector2(0, -1)
		};

		public bool OnProcessMatch(Match match)
		{
			if (match.blockCount > 0 && match.totalLineLength < 5)
			{
				Create(match.activeEntity.gridPosition);

				return true;
			}

			return false;
		}

		public bool OnTrigger(Entity e, TriggerType type)
		{
			if (e.type == "RayRemover")
			{
				Execute(e);
				return true;
			}

			return false;
		}

		public Entity Create(IntVector2 pos)
		{
			var entity = pool.CreateEntity();
			entity.type = "RayRemover";
			entity.move.target = pos;
			entity.position = pos;

			entity.layer = Layer.Item;
			entity.swappable = true;
			entity.trickling = true;
			entity.triggerBySwapping = true;
			entity.triggerByDoubleTapping = true;
			entity.triggerByDestroying = true;

			viewFactory.Create(entity);

			return entity;
		}

		void Execute(Entity subject)
		{
			IntVector2 deltaDir;

			// use swap direction for swapped item rays
			if (subject.swap.active)
			{
				// Example: swapped from (2,3) into (3,3) gives (1,0), so the ray carries on in the
				// swap direction.
				deltaDir = subject.gridPosition - subject.swap.from;
			}
			// otherwise use random direction
			else
			{
				possibleDirections.Shuffle();

				// Takes the first direction whose neighbour is on the grid and either not blocked
				// or blocked but hittable.
				deltaDir = possibleDirections.FirstOrDefault(
					dir =>
						{
							var newPos = subject.gridPosition + dir;
						
							if (!grid.IsValidPosition(newPos) )
							{
								return false;
							}
						
							var field = grid.GetField(newPos);
							return field == null || !field.blocking || field.canBeHit;
						}
					);
			}

			// A zero direction fires no ray and plays no sound.
			if (deltaDir != IntVector2.zero)
			{
				ExlodeNextField(subject.gridPosition, deltaDir);
				sounds.explosion.Play();
			}
		}

		void ExlodeNextField(IntVector2 pos, IntVector2 delta)
		{
			// The walk ends off the grid or at a blocking field that cannot be hit.
			if (!grid.IsValidPosition(pos) )
			{
				return;
			}

			var field = grid.GetField(pos);
			if (field != null && field.blocking && !field.canBeHit)
			{
				return;
			}

			// The first call is on the remover's own cell, so the remover is exploded too.
			var entity = grid.GetLowestEntityIfValid(pos);
			if (entity != null)
			{
				explosions.Explode(entity);
			}

			// pos is advanced before the lambda captures it, so the next call handles the
			// following cell.
			pos += delta;

			delayedAction.After(
				0.1f,
				() =>
				{
					ExlodeNextField(pos, delta);
				}
			);
		}
	}
}
