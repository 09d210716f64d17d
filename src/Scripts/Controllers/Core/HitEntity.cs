/*
 * Applies hits to board entities: it lowers hitpoints, fires trigger and hit events, credits
 * objectives, plays hitpoint, merge and effect views, and schedules removal when hitpoints run
 * out. Position hits scan layers from 3 down to 0 and stop at the first hit-blocking entity that
 * was not already marked for destruction. Neighbour hits strike entities flagged
 * hittableByNeighbors in the four orthogonal cells. Every hit ends in the four-argument Hit, which
 * passes its HitContext by ref into the trigger event. The query methods repeat the same layer and
 * blocking rules without changing any entity.
 */
namespace PuzzleCore
{
	using System;
	using UnityEngine;

	public class HitEntity : Controller
	{
		[Inject] private Grid grid;
		[Inject] private Round round;
		[Inject] private BoardView boardView;
		[Inject] private Events events;
		[Inject] private DelayedActionSystem delayedAction;
		[Inject] private ObjectiveSystem objectiveSystem;
		[Inject] private Pool pool;
		[Inject] private Configuration configuration;
		[Inject] private ViewFactory viewFactory;
		[Inject] private MergerViewController mergerViewController;

		/// <summary>
		/// Only the four orthogonal cells count as neighbours, so diagonals are never hit.
		/// </summary>
		public readonly IntVector2[] neighborOffset = {
			new IntVector2( 0, -1),
			new IntVector2(-1,  0),
			new IntVector2( 1,  0),
			new IntVector2( 0,  1)
		};

		private HitAnimationConfig hitAnimationConfig
        {
            get { return configuration.core.animations.hit; }
        }

		public void HitPositionAndNeighbors(
			Entity target,
			int amount = 1,
			float timeToRemove = 0f,
			HitContext context = default(HitContext))
		{
			// Neighbours are hit only when no blocking entity stopped the hit on the target's own
			// cell.
			if (HitPosition(target, amount, timeToRemove, context))
			{
				HitNeighbors(target, amount, timeToRemove, context);
			}
		}

		public bool HitPosition(
			Entity target,
			int amount = 1,
			float timeToRemove = 0f,
			HitContext context = default(HitContext)
		)
		{
			return HitAtPosition(target.move.target, amount, timeToRemove, ref context);
		}

		public bool HitAtPosition(
			IntVector2 targetPosition,
			int amount,
			float timeToRemove,
			ref HitContext context)
		{
			// Top layer first, so upper entities shield lower ones.
			for (int layer = 3; layer >= 0; layer--)
			{
				var entity = grid.GetEntityIfValid(layer, targetPosition);
				if (entity != null)
				{
					// This is read before the hit, so a blocking entity that this very hit
					// destroys still stops the scan; only one already doomed beforehand lets the
					// hit pass through.
					var entityWillBeDestroyedBefore = entity.willBeDestroyed;
					Hit(entity, amount, timeToRemove, ref context);
					if (entity.hitBlocking && !entityWillBeDestroyedBefore)
					{
						return false;
					}
				}
			}

			return true;
		}

		public void HitNeighbors(
			Entity target,
			int amount = 1,
			float timeToRemove = 0f,
			HitContext context = default(HitContext))
		{
			IntVector2 position = target.move.target;
			int layerSize = Grid.layerCount;

			foreach (var offset in neighborOffset)
			{
				IntVector2 neighbor = position + offset;
				if (grid.IsValidPosition(neighbor))
				{
					for (int i = 0; i < layerSize; i++)
					{
						var e = grid.GetEntity(i, neighbor);
						if (e != null && e.hittableByNeighbors)
						{
							Hit(e, amount, timeToRemove, ref context);
						}
					}
				}
			}
		}

		public void Hit(Entity e, int amount = 1, float timeToRemove = 0f)
		{
			var context = new HitContext();
			Hit(e, amount, timeToRemove, ref context);
		}

		public void Hit(Entity e, int amount, ref HitContext context)
		{
			Hit(e, amount, 0f, ref context);
		}

		public void Hit(Entity e, ref HitContext context)
		{
			Hit(e, 1, 0f, ref context);
		}

		public void Hit(Entity e, int amount, float timeToRemove, ref HitContext context)
		{
			var match = context.match;
			if (!CanBeHit(e, match)) return;

			int hitpointsOfEntityBeforeHit = e.hitpoints;
			// Clamped to the remaining hitpoints. With 2 hitpoints and amount 5, amount becomes 2
			// and hitpoints end at 0. At 0 hitpoints amount is 0, so there is no damage, trigger
			// or objective credit, but events.Hit still fires.
			amount = Math.Min(amount, e.hitpoints);
			var isMerge = match != null && match.entities.Contains(e);

			if (amount > 0)
			{
				e.hitpoints -= amount;
				if (isMerge)
				{
					e.hitByMatch = match;
				}

				// The hitpoint trigger fires once per entity unless triggerMultipleTimes is set.
				if (!e.triggered || e.triggerMultipleTimes)
				{
					if (e.triggerByHitting)
					{
						e.triggered = true;
						events.Trigger(e, TriggerType.Hitpoint, ref context);
					}
				}

				FulfillObjectiveIfNecessary(e, amount);
			}

			events.Hit(e, context);

			if (amount > 0 && e.view != null)
			{
				// The hitpoint animation plays only when the merge controller does not take over
				// the view.
				if (!mergerViewController.MergeIfPossible(e, match))
				{
					var hpView = e.view.GetComponent<IHitpointsView>();
					if (hpView != null)
					{
						hpView.AnimateHitpoints(e.hitpoints, e.destructable, isMerge ? match : null);
					}
				}

				var hitFxView = e.view.GetComponent<SpawnFxOnHitView>();
				if (hitFxView != null)
				{
					hitFxView.Spawn(e.color, boardView);
				}
			}

			// Uses pre-hit hitpoints and the clamped amount, e.g. 2 hitpoints hit for 2 leaves 0,
			// so removal is scheduled.
			if (EntityWillBeDestroyedByHits(e, hitpointsOfEntityBeforeHit, amount))
			{
				var originalDestroyTime = e.dissolveDuration != 0 ? e.dissolveDuration : hitAnimationConfig.defaultDissolveDuration;
				// A positive caller value is used as the removal time as is; otherwise it is now
				// plus the entity's dissolve duration, or the configured default when that is
				// zero.
				e.timeToRemove = timeToRemove > 0 ? timeToRemove : Engine.time + originalDestroyTime;
				if (isMerge && match.showMergeAnimation)
				{
					float mergeTime = Engine.time + hitAnimationConfig.supergemMergeDuration;
					// A shown merge animation pushes removal back to at least its end.
					e.timeToRemove = Mathf.Max(e.timeToRemove, mergeTime);
				}
			}
		}

		public bool WillDestroyEntityWhenHitPosition(Entity target, int amount = 1, Match match = null)
		{
			// An entity already marked for destruction counts as destroyed whether or not a hit
			// can reach it.
			if (target.willBeDestroyed)
			{
				return true;
			}

			if (CanHitReach(target))
			{
				return CanBeHit(target, match) && EntityWillBeDestroyedByHits(target, target.hitpoints, amount);
			}

			return false;
		}

		private bool CanBeHit(Entity e, Match match)
		{
			return e.canBeHit && !events.CannotBeHit(e, match);
		}

		private bool EntityWillBeDestroyedByHits(Entity e, int hitpointsOfEntityBeforeHit, int hits)
		{
			// True once no hitpoints would remain: 3 hitpoints and 1 hit leave 2, so false; 1 and
			// 1 leave 0, so true.
			return e.hitable && e.destructable && !e.willBeDestroyed && !(hitpointsOfEntityBeforeHit - hits > 0);
		}

		public bool CanHitReach(Entity target)
		{
			var position = target.move.target;
			for (int layer = 3; layer >= 0; layer--)
			{
				// On the target's own layer the target itself is used, so it counts as reached
				// whatever the grid holds there.
				var entity = layer == (int)target.layer ? target : grid.GetEntityIfValid(layer, position);
				if (entity != null)
				{
					if (entity == target)
					{
						return true;
					}

					if (entity.hitBlocking && !entity.willBeDestroyed)
					{
						break;
					}
				}
			}

			return false;
		}

		public Entity GetEntityThatWouldBeHitAtPosition(IntVector2 position, Match match = null)
		{
			for (int layer = 3; layer >= 0; layer--)
			{
				var entity = grid.GetEntityIfValid(layer, position);
				if (entity != null)
				{
					// The first hittable entity wins; an unhittable one is skipped unless it
					// blocks, which ends the search.
					if (CanBeHit(entity, match))
					{
						return entity;
					}

					if (entity.hitBlocking && !entity.willBeDestroyed)
					{
						break;
					}
				}
			}

			return null;
		}

		public void FulfillObjectiveIfNecessary(Entity e, int amount = 1, bool isExtra = false)
		{
			foreach (var objective in round.objectiveProgress)
			{
				if (objectiveSystem.IsEntityFulfillingObjective(e, objective, isExtra, true))
				{
					// In headless mode no sprite is fetched, and a null sprite goes to the sprite
					// path.
					Sprite sprite = viewFactory.isHeadless ? null : objective.FetchSpriteFromEntity(e);

					// When the objective has no sprite for the entity, a standalone view is built
					// and flown instead.
					if (sprite == null && !viewFactory.isHeadless)
					{
						EntityView v = viewFactory.CreateIndependentView(e);
						objectiveSystem.FlyGameObjectToObjectiveViewAndUpdateAmount(e.gridPosition, v.gameObject, objective, amount);
					}
					else
					{
						objectiveSystem.FlySpriteToObjectiveViewAndUpdateAmount(e.gridPosition, sprite, objective, amount);
					}
				}
			}
		}
	}
}
