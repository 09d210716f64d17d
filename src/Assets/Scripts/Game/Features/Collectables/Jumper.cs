/*
 * Jumpers ("j") are swappable, hittable items that are never destroyed by hits. When a qualifying
 * match hits one, it flies to the match's active entity and hits or pushes the item it lands on.
 * When a jumper arrives on a "t" target field, it fulfils its objective and is removed with an
 * animation. Editor hooks add both brushes and an auto-amount Jumper objective.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public class Jumper : Feature, IOnInitItem, IOnInitField, IOnEntityArrived, IOnHit, IOnLevelEditorInitBrushes, IOnLevelEditorInitPossibleObjectives
	{
		[Inject]
		HitEntity hitEntity;

		[Inject]
		Grid grid;

		[Inject]
		Pool pool;

		[Inject]
		Events events;

		/// <summary>
		/// Seconds per grid unit of distance, so a jump of magnitude 3 lasts 0.9 seconds.
		/// </summary>
		const float speed = 0.3f;

		[Inject]
		LevelEditorViewConfig levelEditorViewConfig;

		public void OnInitItem(Entity e)
		{
			if (e.definition == "j")
			{
				e.type = "Jumper";
				e.blocking = true;
				e.hittableByNeighbors = true;
				e.hitable = true;
				e.destructable = false;
				e.swappable = true;
			}
		}

		public void OnInitField(Entity e)
		{
			if (e.definition == "t")
			{
				e.type = "JumperTarget";
				e.hitable = false;
				e.blockWater = true;
			}
		}

		#region IOnEntityArrived implementation

		public void OnEntityArrived(Entity subject)
		{
			if (subject.type == "Jumper")
			{
				var currentField = grid.GetField(subject.gridPosition);
				if (currentField != null && currentField.type == "JumperTarget")
				{
					//jumper arrived in button
					hitEntity.FulfillObjectiveIfNecessary(subject);
					subject.RemoveAnimated();
				}
			}
		}

		#endregion

		#region IOnHit implementation

		/// <summary>
		/// Ignores hits from special item and chain reaction matches, and jumpers that are already
		/// moving.
		/// </summary>
		public void OnHit(Entity subject, Match match)
		{
			if (subject.type == "Jumper" && match != null && match.type != Match.Type.SpecialItem && 
				match.type != Match.Type.ChainReaction && !subject.move.active)
			{
				var target = match.activeEntity;
				var flyingAtTarget = grid.GetFlying(target.gridPosition);
				var itemAtTarget = grid.GetItem(target.gridPosition);
				// A jump needs no flyer at the target, a different cell, and either a hittable,
				// destructible item there or a colour-removal match.
				if (flyingAtTarget == null && subject.gridPosition != target.gridPosition
					&& ((itemAtTarget != null && itemAtTarget.canBeHit && itemAtTarget.destructable)
						|| match.type == Match.Type.ColorRemoval)) // activators should target items as well for whatever they trigger..
				{
					var duration = (subject.gridPosition - target.gridPosition).magnitude * speed;
					subject.Move(subject.gridPosition, target.gridPosition, duration);
					// While in flight the jumper sits on the Flying layer, which is what the
					// GetFlying check sees for any other jumper aiming at the same cell.
					grid.SetEntityLayer(subject, Layer.Flying);
					subject.After(duration, (e) =>
					{						
						// The item is read again after the flight, because the cell may have
						// changed meanwhile. It is hit if destructible, otherwise pushed with the
						// original match.
						itemAtTarget = grid.GetItem(target.gridPosition);
						if (itemAtTarget != null)
						{
							if(itemAtTarget.canBeHit && itemAtTarget.destructable)
							{
								hitEntity.Hit(itemAtTarget);
							}
							else
							{
								events.PushItem(itemAtTarget, match);
							}
						}
						grid.SetEntityLayer(subject, Layer.Item);
					});
				}
			}
		}

		#endregion

		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			var brushes = new List<ABrush>();
			var jumper = levelEditorViewConfig.jumper;
			var spriteView = jumper.jumperView;

			brushes.Add(new SimpleBrush(Layer.Item, "Jumper", "j", string.Empty, spriteView.sprites[0]));
			brushes.Add(new SimpleBrush(Layer.Field, "JumperTarget", "t", string.Empty, jumper.targetSprite));

			var brushGroup = new BrushGroup("Shooter BrushGroup", spriteView.sprites[0], brushes);
			brushGroups.Add(brushGroup);
		}

		public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
		{
			possibleObjectives.Add(new Objective { type = "Jumper", autoAmount = true });
		}
	}
}
