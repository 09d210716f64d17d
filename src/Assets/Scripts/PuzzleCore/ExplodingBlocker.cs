/*
 * Defines a blocker item that, once hit, passes hits on to nearby cells after a short delay. Items
 * with definition "e" are created blocking and unhittable, and become hittable when the level
 * finishes initializing or shortly after they arrive. Each hit records its time, may pass a hit
 * down to its own cell, and schedules Spread. Spread hits adjacent blockers that were not hit in
 * the last second, and otherwise the highest neighbouring entity that accepts neighbour hits. The
 * recorded time stops two blockers from hitting each other back and forth.
 */
using System;
using System.Collections.Generic;
using Alsanor.Coroutines;
using UnityEngine;
using PuzzleCore;

#pragma warning disable 649

namespace PuzzleCore
{
	public class ExplodingBlocker : Feature
	{
        const float spreadDelay = .1f;
        /// <summary>
        /// Seconds a blocker is skipped by spreads after being hit; one hit at t=5.0 can be
        /// followed by a spread hit only after t=6.0.
        /// </summary>
        const float doubleSpreadPreventionInteval = 1;
        const float spawnHitDelay = .2f;

        [Inject]
        Grid grid;
        [Inject]
        HitEntity hitEntity;
        [Inject]
        DelayedActionSystem delayedAction;
        [Inject]
        Pool pool;
        [Inject]
        Explosions explosions;

        readonly AssetProxy<GameObject> hitEffectPrefab = AssetLoader.LoadLater("FX/fx_ice_break", ".prefab");


		public void OnInitItem(Entity e)
		{
            if (e.definition == "e")
			{
				e.type        = "ExplodingBlocker";
				e.blocking    = true;
				e.hitable     = false;
				e.trickling   = true;
				e.swappable   = true;
				e.hitBlocking = true;
				e.hitpoints = e.ParseConfiguration(1);
                e.colorRemover.targetable = true;
            }
        }

        public void OnLevelInitialized()
        {
            foreach (var entity in pool.entities)
            {
                if (entity.type == "ExplodingBlocker")
                {
                    // Blockers are created unhittable in OnInitItem. All blockers present once the
                    // level is initialized get both hit flags here.
                    entity.hittableByNeighbors = true;
                    entity.hitable = true;
                }
            }
        }

        public void OnEntityArrived(Entity subject)
        {
            if (subject.type == "ExplodingBlocker")
            {
                // Arriving blockers get the same flags only after spawnHitDelay, so they ignore
                // hits for the first 0.2 s.
                delayedAction.After(spawnHitDelay, () =>
                {
                    subject.hittableByNeighbors = true;
                    subject.hitable = true;
                });
            }
        }

        public void OnHit(Entity subject, HitContext context)
		{
			if (subject.type == "ExplodingBlocker")
			{
                // Stamped before the spread is scheduled, so a neighbour's spread within
                // doubleSpreadPreventionInteval skips this blocker.
                subject.explodingBlocker.lastHitTime = Engine.time;

                var pos = subject.gridPosition;

                // The hit is passed down to this cell only for a match whose active entity is not
                // a blocker.
                if (context.match != null && context.match.activeEntity.type != "ExplodingBlocker")
                {
                    var item = grid.GetItemIfValid(pos);
                    // If the item here is the subject itself, its lastHitTime was just set to now,
                    // so this test fails and the else branch runs.
                    if (item != null && item.type == "ExplodingBlocker" && Engine.time > item.explodingBlocker.lastHitTime + doubleSpreadPreventionInteval)
                    {
                        hitEntity.HitPosition(item, 1);
                    }
                    else
                    {
                        var bottom = grid.GetHighestEntityIfValid(pos);
                        if (bottom != null && bottom.hittableByNeighbors)
                        {
                            hitEntity.HitPosition(bottom, 1);
                        }
                    }
                }

                // Reads subject.gridPosition when the delay ends, so the spread uses where the
                // blocker is at that time.
                delayedAction.After(spreadDelay, () => Spread(subject.gridPosition));

                if (subject.view != null)
                {
                    Obj.CreateGameObject(hitEffectPrefab, subject.view.gameObject);
                }
			}
		}

        /// <summary>
        /// Per direction: a blocker past its interval is hit; a cell with no item or a non-blocker
        /// item falls back to its highest entity; a recently hit blocker gets nothing.
        /// </summary>
        public void Spread(IntVector2 pos)
        {
            for (var i = 0; i < grid.allDirections.Length; i++)
            {
                var item = grid.GetItemIfValid(pos + grid.allDirections[i]);
                if (item != null && item.type == "ExplodingBlocker" && Engine.time > item.explodingBlocker.lastHitTime + doubleSpreadPreventionInteval)
                {
                    hitEntity.HitPosition(item, 1);
                }
                else if (item == null || item.type != "ExplodingBlocker")
                {
                    var bottom = grid.GetHighestEntityIfValid(pos + grid.allDirections[i]);
                    if (bottom != null && bottom.hittableByNeighbors)
                    {
                        hitEntity.HitPosition(bottom, 1);
                    }
                }
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // The brush may only be placed where the field layer holds BackgroundField.
            brushGroups.AddSimpleBrushGroup(Layer.Item, "ExplodingBlocker", "e", true, FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, "BackgroundField"));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() { type = "ExplodingBlocker", autoAmount = true }
            );
        }
	}
}
