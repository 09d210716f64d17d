/*
 * Spawns an "ObjectiveRemover" item for qualifying matches. When triggered, it hits its own cell,
 * picks one other entity and flies an effect onto it, exploding it on arrival. FindTarget searches
 * three tiers in turn: entities tied to unfinished objectives, then blocking entities off the grid
 * layer, then any matchable entity. Every tier excludes the remover's own cell. After a swap it
 * picks a target by direction, otherwise at random.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;

namespace PuzzleCore {
    class ObjectiveRemover : Feature {
        [Inject] Pool pool;
        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;

        readonly EntityList targets = new EntityList();

        readonly AssetProxy<GameObject> flyingObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingObjectiveRemover", ".prefab");

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type) {
            if (e.type == "ObjectiveRemover") {
                Execute(e);
                return true;
            }

            return false;
        }

        public Entity Create(IntVector2 pos) {
            Entity entity = pool.CreateEntity(addToEntityList: true);

            entity.type = "ObjectiveRemover";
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

            Entity target = FindTarget(subject);

			if (target != null) {
				// The effect starts at the remover's offset inside the target's view and moves to
				// local zero in 0.3 seconds, so the explosion at 0.3 seconds lines up with its
				// arrival. The view is removed at 0.5 seconds.
				GameObject view = Obj.CreateGameObject(flyingObjectiveRemoverPrefab, target.view.gameObject, subject.position - target.position);
				view.transform.DOLocalMove(Vector3.zero, 0.3f);

				target.After(0.3f, e => {
					explosions.Explode(e, false, 1, 0.4f);
				});

				delayedAction.After(0.5f, () => {
					Obj.Destroy(view);
				});
			}

			sounds.objectiveRemover.Play();
        }

        Entity FindTarget(Entity subject) {
            Entity target = null;
            IntVector2 pos = subject.gridPosition;

            // An entity qualifies when its objectiveType, or its type if that is null, names an
            // objective whose currentAmount is still below targetAmount. No tier checks targeted.
            targets.Set(e => round.objectiveProgress.Any(a => a.type == (e.objectiveType ?? e.type) && a.currentAmount < a.targetAmount) && e.gridPosition != pos);

            if (targets.Count == 0) { targets.Set(e => e.blocking && e.layer != Layer.Grid && e.gridPosition != pos); }

            if (targets.Count == 0) { targets.Set(e => e.canMatch && e.gridPosition != pos); }

            if (targets.Count == 0) {return null;}

            if (subject.swap.active) {
                Vector2 delta = subject.position - subject.swap.from;
                float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
                float smallestAngleDiff = float.MaxValue;

                foreach (Entity e in targets) {
                    Vector2 delta2 = e.position - subject.position;
                    float angle2 = Mathf.Atan2(delta2.y, delta2.x) * Mathf.Rad2Deg;

                    float angleDiff = Mathf.Abs(Mathf.DeltaAngle(angle2, angle));
                    // The strict comparison keeps the first candidate on equal angles, and there
                    // is no distance tie-break. After a swap up (angle 90), entities at 90° and
                    // 100° differ by 0 and 10, so the one at 90° wins.
                    if (angleDiff < smallestAngleDiff) {
                        smallestAngleDiff = angleDiff;
                        target = e;
                    }
                }
            } else {
                target = targets.Random();
            }

            return target;
        }
    }
}
