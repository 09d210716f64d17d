/*
 * Turns level items defined as "J" into blockers that jump to another cell after being hit. OnHit
 * queues each hit blocker, and OnEntitiesSettled later sends each queued blocker that still has
 * hitpoints to a cell picked by FindTarget, then empties the queue. JumpToTarget lifts the blocker
 * onto the flying layer and tweens its view. After the same duration, HandleArrived removes
 * whatever item occupies the target and returns the blocker to the item layer. The class also
 * registers a level-editor brush and objective for the type.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	[System.Serializable]
	public class JumpingBlockerAnimationConfig
	{
		public float durationPerUnit = 0.12f;
		public float maxDuration = 0.6f;
	}

	public class JumpingBlocker : Feature, IOnInitItem, IOnEntitiesSettled, IOnLevelEditorInitBrushes, IOnLevelEditorInitPossibleObjectives, IOnHit
	{
		[Inject]
		Configuration configuration;

		[Inject]
		DelayedActionSystem delayedActionSystem;

		[Inject]
		Grid grid;

		[Inject]
		Pool pool;

		EntityList targets = new EntityList();

		private JumpingBlockerAnimationConfig AnimationConfig { get { return configuration.core.animations.jumpingBlocker; } }

		#region IOnInitItem implementation

		public void OnInitItem(Entity e)
		{
			if (e.definition == "J")
			{
				e.type = "JumpingBlocker";
				e.hitable = true;
				e.hittableByNeighbors = true;
				e.hitpoints = e.ParseConfiguration(1);
				e.matchable = false;
				e.swappable = false;
				e.trickling = false;
				e.triggerByHitting = true;
			}
		}

		#endregion

		#region IOnHit implementation

		/// <summary>
		/// Filled by OnHit during a match and drained by OnEntitiesSettled, so jumps wait until the
		/// board is settled.
		/// </summary>
		List<Entity> scheduledToJump = new List<Entity>();

		public void OnHit(Entity subject, Match match)
		{
			if (subject.type == "JumpingBlocker")
			{
				scheduledToJump.Ensure(subject);
			}
		}

		#endregion

		#region jumpingBlocker specific methods

		IntVector2 FindTarget()
		{
			return targets.Random(EntityGemExtensions.IsGem, true).gridPosition;
		}

		void JumpToTarget(IntVector2 target, Entity entity)
		{
			// Made unhittable while airborne; HandleArrived restores it on landing.
			entity.hitable = false;
			grid.SetEntityLayer(entity, Layer.Flying);

			Vector3 moveToPos = target;
			Vector3 overallDistance = moveToPos - (Vector3)entity.gridPosition;
			// With the defaults, a 3-unit jump takes 3 × 0.12 = 0.36 s, while a 10-unit jump gives
			// 1.2 s and is capped at 0.6 s.
			float animationTime = overallDistance.magnitude * AnimationConfig.durationPerUnit;
			animationTime = Mathf.Min(AnimationConfig.maxDuration, animationTime);
			if (entity.view)
			{
				entity.view.MoveToFlyingLayer();
				entity.view.transform.DOLocalMove(moveToPos, animationTime);
			}
			// Runs even without a view, so grid state still updates when the tween ends.
			delayedActionSystem.After(animationTime, () =>
			{
				HandleArrived(entity, target);
			});
		}

		void HandleArrived(Entity entity, IntVector2 targetPos)
		{
			var itemThere = grid.GetItem(targetPos);
			if (itemThere != null)
			{
				pool.DestroyEntity(itemThere);
				itemThere.view.Destroy();
			}
			entity.move.target = targetPos;
			grid.SetEntityLayer(entity, Layer.Item);
			if (entity.view)
			{
				entity.view.MoveToItemsLayer();
			}
			entity.hitable = true;
		}

		#endregion

		#region IOnEntitiesSettled implementation

		public void OnEntitiesSettled()
		{
			foreach (var entity in scheduledToJump)
			{
				// A blocker whose hitpoints reached zero stays put.
				if(entity.hitpoints > 0)
				{
					var target = FindTarget();
					JumpToTarget(target, entity);
				}
			}
			// Cleared after the loop, so each queued hit gives at most one jump per settle.
			scheduledToJump.Clear();
		}

		#endregion

		#region IOnLevelEditorInit implementation

		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			brushGroups.AddSimpleBrushGroup(Layer.Item, "JumpingBlocker", "J", false);
		}

		public void OnLevelEditorInitPossibleObjectives(List<Objective> objectives)
		{
			objectives.Add(new Objective { type = "JumpingBlocker", autoAmount = true });
		}

		#endregion
	}
}
