/*
 * Spawns items of type "JumpingCracker" for qualifying matches and handles triggers on that type.
 * On a trigger it hits the item's cell and flies an effect to the gem that has gone longest since
 * it last arrived. OnEntityArrived stamps each arriving entity with the engine time, and
 * FindTarget ranks on that stamp. When the effect lands, the target and its four orthogonal
 * neighbours explode.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

namespace PuzzleCore {
    class FrozenTargeter : Feature {
        [Inject] Pool pool;

        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;
        [Inject] Grid grid;
        [Inject] BoardView boardView;

        readonly EntityList targets = new EntityList();

        readonly AssetProxy<GameObject> flyingObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingObjectiveRemover", ".prefab");

        /// <summary>
        /// Offsets of the four edge neighbours; for a target at (3,3) they give (3,2), (2,3), (4,3)
        /// and (3,4).
        /// </summary>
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

            Entity target = FindTarget();

			if (target != null) {
                GameObject view = Obj.CreateGameObject(flyingObjectiveRemoverPrefab, target.view.gameObject, subject.position - target.position);
                view.transform.DOLocalMove(Vector3.zero, 0.3f);

                // Runs 0.3 seconds after launch, matching the DOLocalMove duration, while the view
                // is destroyed later at 0.5 seconds.
                target.After(0.3f, CreateExplosionAtTarget);

                delayedAction.After(0.5f, () => {
                    Obj.Destroy(view);
                });
            }

            sounds.objectiveRemover.Play();
        }

        void CreateExplosionAtTarget(Entity targetItem) {
            explosions.Explode(targetItem, false, 1, 0.4f);

			foreach (IntVector2 delta in pattern) {
				Entity item = grid.GetLowestEntityIfValid(targetItem.gridPosition + delta);
				
				if (item != null) {
					explosions.Explode(item, false, 1, 0.4f);
				}
            }

            sounds.explosion.Play();
        }

        Entity FindTarget() {
            IEnumerable<Entity> entities = targets.Set(a => a.type == "Gem");
            // Picks the gem with the smallest timeOfLastMovment and, among equal times, the
            // smallest y. The chosen gem is not marked targeted.
            return entities.MinBy(a => a.frozenTargeter.timeOfLastMovment, a => a.position.y);
        }

        public void OnEntityArrived(Entity e) {
            // This timestamp is read by FindTarget. An entity that keeps arriving keeps getting a
            // later time, so it falls in the ranking.
            e.frozenTargeter.timeOfLastMovment = Engine.time;
        }
    }
}
