/*
 * Spawns a swappable "CrossRemover" item at the active cell of a qualifying match. When that item
 * is triggered, it sends four chains of explosions outward from its cell: right, up, left and
 * down. Each chain explodes one cell, then schedules itself for the next cell 0.1 seconds later,
 * until it leaves the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace PuzzleCore {
    class CrossRemover : Feature {
        [Inject] Pool pool;
        
        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;
        [Inject] Grid grid;

		List<IntVector2> possibleDirections = new List<IntVector2>() {
			new IntVector2(1, 0),
			new IntVector2(0, 1),
			new IntVector2(-1, 0),
			new IntVector2(0, -1)
		};
		
        /// <summary>
        /// Acts only on matches with a positive blockCount and a totalLineLength of four or less,
        /// and returns true when it created the item.
        /// </summary>
        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type) {
            if (e.type == "CrossRemover") {
                Execute(e);
                return true;
            }

            return false;
        }

        public Entity Create(IntVector2 pos) {
            Entity entity = pool.CreateEntity(addToEntityList: true);

            entity.type = "CrossRemover";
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

        void Execute(Entity subject) {
			foreach (IntVector2 direction in possibleDirections) {
				ExlodeNextField(subject.gridPosition, direction);
			}

			sounds.explosion.Play();
		}

		/// <summary>
		/// This is one recursive step of a chain, and the first call works on the subject's own
		/// cell. So a cell k steps away explodes about k × 0.1 seconds after the trigger; for
		/// example, the third cell to the right explodes at 0.3 seconds.
		/// </summary>
		void ExlodeNextField(IntVector2 pos, IntVector2 delta)
		{
			if (!grid.IsValidPosition(pos)) 
				return;
			
			Entity item = grid.GetLowestEntityIfValid(pos);
			
			if (item != null) {
				explosions.Explode(item, false, 1, 0.4f);
			}

			 // pos is advanced before the lambda captures it, so the delayed call receives the
			 // next cell. The validity check at the top ends the chain at the grid edge.
			 pos = pos + delta;

			 delayedAction.After(0.1f, () => {
				ExlodeNextField(pos, delta);
			});                       
		}
    }
}
