/*
 * Turns "F" cells into spreading fields and fills every other open cell with a placeholder
 * "SpreadingFieldTarget" entity when the level starts. When a swap or match involves a reachable
 * spreading field, OnTrigger flags the hit context. OnHit then replaces each hit target with a new
 * spreading field and counts it toward the "SpreadingField" objective. OnLevelInitialized must run
 * first, because the activeInCurrentLevel flag it sets gates OnTrigger, and it also looks up the
 * objective that OnHit advances. The objective's target amount is the number of grid fields still
 * able to become spreading fields.
 */
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
	public static class EntitySpreadingFieldExtensions
	{
		public static bool IsSpreadingField(this Entity e)
		{
			return e != null && e.type == "SpreadingField";
		}

		public static bool IsSpreadingFieldTarget(this Entity e)
		{
			return e != null && e.type == "SpreadingFieldTarget";
		}
	}

	public class SpreadingField : Feature
	{
		[Inject]
		private Pool pool;

		[Inject]
		private ViewFactory viewFactory;

		[Inject]
		private Grid grid;

		[Inject]
		private Round round;

		[Inject]
		private HitEntity hitEntity;

		/// <summary>
		/// Set in OnLevelInitialized; null when the level has no "SpreadingField" objective, in
		/// which case spreading still happens but counts nothing.
		/// </summary>
		private Objective objective;
		private bool activeInCurrentLevel;

		public void OnInitField(Entity e)
		{
			if (e.definition == "F")
			{
				e.type = "SpreadingField";
				e.hitable = true;
				e.destructable = false;
				e.triggerByHitting = true;
				e.triggerMultipleTimes = true;
				e.completeObjectiveCondition = CompleteObjectiveCondition.Manual;
			}
		}

		/// <summary>
		/// Builds a spreading field at a cell and passes it through OnInitField, which applies the
		/// field flags because the definition is "F". It then creates its view and writes it into
		/// the grid's field layer at that cell.
		/// </summary>
		void Create(Vector2 entityPosition)
		{
			var entity = pool.CreateEntity();
			entity.definition = "F";
			entity.position = entityPosition;
			entity.move.target = (IntVector2)entityPosition;
			entity.layer = Layer.Field;
			OnInitField(entity);
			viewFactory.Create(entity);

			grid.SetField(entity.gridPosition, entity);
		}

		public void OnHit(Entity e, HitContext context)
		{
			if (e.type == "SpreadingFieldTarget")
			{
				// The flag is set by OnTrigger only when a reachable spreading field took part in
				// the swap or match.
				if (context.speadingFieldsShouldSpread)
				{
					// A target already marked for destruction is skipped, so one target never
					// spawns two fields or counts twice.
					if (!e.willBeDestroyed)
					{
						e.Remove(0);
						e.DestroyViewIfExisting();

						Create(e.position);

						if (objective != null)
						{
							// The logical and the visual counters both advance by one for each
							// converted target.
							++objective.currentAmount;
							++objective.currentAmountVisual;
						}
					}
				}
				else
				{
					// Without the spread flag, the hit restores hitpoints to 1 instead of
					// converting the target.
					e.hitpoints = 1;
				}
			}
		}

		[Priority(-100)]
		public bool OnTrigger(Entity e, TriggerType type, ref HitContext context)
		{
			// Levels with no spreading field at start skip all checks, so the context is never
			// flagged.
			if (!activeInCurrentLevel) return false;
			if (type == TriggerType.Swap)
			{
				// For a swap, a spreading field under either the moved gem or its partner is
				// enough to spread.
				if (IsOnReachableSpreadingField(e) ||
				    IsOnReachableSpreadingField(e.swap.partner))
				{
					context.speadingFieldsShouldSpread = true;
				}
			}
			else
			{
				// Otherwise the trigger spreads if the entity itself sits on a reachable field, or
				// if any matched entity passes ShouldSpread.
				if (IsOnReachableSpreadingField(e) ||
				    context.match != null && context.match.entities.Any(ShouldSpread))
				{
					context.speadingFieldsShouldSpread = true;
				}
			}

			// Always returns false; the method only marks the context and never consumes the
			// trigger.
			return false;
		}

		/// <summary>
		/// This check also resets the found field's hitpoints to 1 as a side effect, so each call
		/// that returns true has already touched the field.
		/// </summary>
		private bool IsOnReachableSpreadingField(Entity e)
		{
			if (e != null)
			{
				var field = grid.GetField(e.gridPosition);
				if (field.IsSpreadingField() && hitEntity.CanHitReach(field))
				{
					field.hitpoints = 1;
					return true;
				}
			}

			return false;
		}

		private bool ShouldSpread(Entity e)
		{
			return
				IsOnReachableSpreadingField(e) ||
				e.isSuperGem && e.swap.active && IsOnReachableSpreadingField(e.swap.partner);
		}

		public void OnLevelInitialized()
		{
			activeInCurrentLevel = pool.Any(a => a.type == "SpreadingField");
			if (activeInCurrentLevel)
			{
				for (var x = 0; x < grid.size.x; ++x)
				{
					for (var y = 0; y < grid.size.y; ++y)
					{
						var item = grid.items[x, y];
						// A cell gets no target if it holds an item, or a cover, that is neither
						// destructable nor trickling, or if it already has any field.
						if (item != null && !item.destructable && !item.trickling) continue;
						var cover = grid.covers[x, y];
						if (cover != null && !cover.destructable && !cover.trickling) continue;
						var field = grid.fields[x, y];
						if (field != null) continue;

						var entity = pool.CreateEntity();
						entity.position = new Vector2(x, y);
						entity.move.target = new IntVector2(x, y);
						entity.layer = Layer.Field;
						entity.type = "SpreadingFieldTarget";
						entity.hitable = true;
						entity.destructable = false;
						entity.triggerByHitting = true;
						entity.triggerMultipleTimes = true;
					}
				}

				// Called once after all placeholder targets are created, not per cell.
				grid.Update();
			}


			// The lookup runs even when no spreading field exists, so the objective can still be
			// found and counted.
			objective = round.objectiveProgress.Find(obj => obj.type == "SpreadingField");
			if (objective != null && objective.autoAmount)
			{
				objective.targetAmount = CountTotalObjetives();
			}
		}

		public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
		{
			if (objective.type == "SpreadingField")
			{
				var spreadingFieldPosition = org.gridPosition;
				var orgIsSpreadingField = grid.GetField(spreadingFieldPosition).IsSpreadingField();
				if (orgIsSpreadingField)
				{
					// If the origin cell has a spreading field, the targets are reachable
					// placeholder targets not already marked for destruction. If none qualify, the
					// fallback selects reachable entities standing on a target cell and does not
					// filter by willBeDestroyed.
					targets.Set(e => e.IsSpreadingFieldTarget() && hitEntity.CanHitReach(e) && !e.willBeDestroyed, -1);
					if (targets.Count == 0)
					{
						targets.Set(e => grid.GetField(e.gridPosition).IsSpreadingFieldTarget() && hitEntity.CanHitReach(e), -1);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Counts fields that are targets, or are both hitable and destructable. Spreading fields
		/// are not destructable, so a grid with 12 targets and 2 "F" fields yields 12.
		/// </summary>
		private int CountTotalObjetives()
		{
			return grid.fields.Count(f => f != null && (f.type == "SpreadingFieldTarget" || f.hitable && f.destructable));
		}

        #region LevelEditor

        public void OnLevelEditorInitBrushes(System.Collections.Generic.List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Field, "SpreadingField", "F");
        }

        public void OnLevelEditorInitPossibleObjectives(System.Collections.Generic.List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = "SpreadingField", autoAmount = true });
        }


        public bool OnLevelEditorUpdateAutoAmountObjective(Objective progressObjective)
        {
            // Returns true only for the "SpreadingField" objective, after recounting its target
            // amount from the current grid.
            if (progressObjective.type == "SpreadingField")
            {
                progressObjective.targetAmount = CountTotalObjetives();
                return true;
            }

            return false;
        }

        #endregion
	}
}
