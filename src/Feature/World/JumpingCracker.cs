/*
 * Spawns a "JumpingCracker" item for qualifying matches. When triggered, it hits its own cell and
 * slides in the direction it was swapped until just before a blocker or the grid edge, then
 * explodes a plus shape there. A flying effect on the board view carries the visual over 0.3
 * seconds, and the explosion is timed to its arrival.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

namespace PuzzleCore {
    class JumpingCracker : Feature {
        [Inject] Pool pool;
        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;
        [Inject] Grid grid;
        [Inject] BoardView boardView;

        readonly AssetProxy<GameObject> flyingObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingObjectiveRemover", ".prefab");

        readonly IntVector2[] pattern = new IntVector2[] {
            new IntVector2(0, -1),
            new IntVector2(-1, 0),
            new IntVector2(1, 0),
            new IntVector2(0, 1)
        };

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type) {
            if (e.type == "JumpingCracker") {
                Execute(e);
                return true;
            }

            return false;
        }

        public Entity Create(IntVector2 pos) {
            Entity entity = pool.CreateEntity(addToEntityList: true);

            entity.type = "JumpingCracker";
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
            hitEntity.HitPosition(subject, 1);

            IntVector2 target = FindTarget(subject);

			// When no step was possible, FindTarget returns the item's own cell, and the explosion
			// happens at once with no flying effect.
			if (target != subject.gridPosition) {
				GameObject view = Obj.CreateGameObject(flyingObjectiveRemoverPrefab, boardView, subject.position);
				view.transform.DOLocalMove(target, 0.3f);

				delayedAction.After(0.5f, () => {
					Obj.Destroy(view);
				});

				delayedAction.After(0.3f, () => {
					CreateExplosionAtTarget(target);
                });
			} else {
				CreateExplosionAtTarget(target);
			}

            sounds.objectiveRemover.Play();
        }

        void CreateExplosionAtTarget(IntVector2 target) {
            Entity targetItem = grid.GetLowestEntityIfValid(target);

			if (targetItem != null) {
				explosions.Explode(targetItem, false, 1, 0.4f);

				// After its explosion, the centre entity is set non-interactable and
				// non-trickling; neighbour entities only get the explosion.
				targetItem.interactable = false;
				targetItem.trickling = false;
			}

			foreach (IntVector2 delta in pattern) {
				Entity item = grid.GetLowestEntityIfValid(target + delta);
				
				if (item != null) {
					explosions.Explode(item, false, 1, 0.4f);
				}
            }

            sounds.explosion.Play();
        }

        IntVector2 FindTarget(Entity subject) {
            // delta is the swap step; a swap from (1,2) to (2,2) gives (1,0). From (2,2) the loop
            // then checks (3,2), (4,2) and onward, and if (5,2) holds a blocking entity the result
            // is (4,2).
            IntVector2 delta = subject.gridPosition - subject.swap.from;
            IntVector2 position = subject.gridPosition + delta;

            while (grid.IsValidPosition(position)) {
                IEnumerable<Entity> entities = grid.GetEntitiesAtPosition(position);
                if (entities.Any(a => a.blocking))
                    break;

                position += delta;
            }

            // Stepping back one delta undoes the last step, which landed on a blocked or invalid
            // cell. If the very first step stops, this returns the item's own cell.
            return position - delta;
        }
    }
}
