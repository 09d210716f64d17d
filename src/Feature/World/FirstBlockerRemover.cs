/*
 * Spawns a "FirstBlockerRemover" item for qualifying matches. When it is triggered, it sends a
 * flying effect from itself to one chosen entity, which explodes as the effect lands. The item's
 * own cell is hit after the attack is launched. FindTarget prefers untargeted, hittable blockers
 * or entities tied to unfinished objectives, and after a swap it picks the one lying most nearly
 * in the swap's direction. Attack marks the choice targeted so that later removers skip it.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;

namespace PuzzleCore {
    class FirstBlockerRemover : Feature {
        [Inject] Pool pool;
        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;

        readonly EntityList targets = new EntityList();
        struct PotentialTarget {
            public Entity e;
            public float angle;
            public float distance;
        }

        readonly AssetProxy<GameObject> flyingObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingObjectiveRemover", ".prefab");

        /// <summary>
        /// Scratch list refilled on each swap-directed search, holding every candidate together
        /// with its angle difference and distance.
        /// </summary>
        List<PotentialTarget> potentialTarget = new List<PotentialTarget>();

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type) {
            if (e.type == "FirstBlockerRemover") {
                Execute(e);
                return true;
            }

            return false;
        }

        public Entity Create(IntVector2 pos) {
            Entity entity = pool.CreateEntity(addToEntityList: true);

            entity.type = "FirstBlockerRemover";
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

        /// <summary>
        /// The subject's position and swap state are read before it is hit, then handed to Attack.
        /// </summary>
        void Execute(Entity subject) {
            SwapComponent swap = subject.swap;
            Vector2 position = subject.position;

            Attack(position, swap);
            hitEntity.HitPosition(subject, 1);

            sounds.objectiveRemover.Play();
        }

        public void Attack(Vector2 position, SwapComponent swap) {
            Entity target = FindTarget(position, swap);
            if (target == null)
                return;
            
            target.targeted = true;
            // The effect is parented to the target's view at the remover's offset from the target,
            // then moved to local zero over 0.3 seconds, so it flies onto the target. The
            // explosion at 0.3 seconds matches its arrival, and the view is removed at 0.5
            // seconds.
            GameObject view = Obj.CreateGameObject(flyingObjectiveRemoverPrefab, target.view.gameObject, position - target.position);
            view.transform.DOLocalMove(Vector3.zero, 0.3f);

            target.After(0.3f, e => {
                explosions.Explode(e, false, 1, 0.4f);
            });

            delayedAction.After(0.5f, () => {
                Obj.Destroy(view);
            });
        }

        Entity FindTarget(Vector2 position, SwapComponent swap) {
            IntVector2 pos = (IntVector2)position;

            // The first pass excludes the remover's own cell and entities already targeted. The
            // fallback to any matchable entity excludes only the remover's cell and does not check
            // targeted.
            targets.Set(e => !e.targeted && e.canBeHit && e.gridPosition != pos && (e.blocking || round.objectiveProgress.Any(a => a.type == (e.objectiveType ?? e.type) && a.currentAmount < a.targetAmount)));
            
            if (targets.Count == 0) {
                targets.Set(e => e.canMatch && e.gridPosition != pos);
            }   
            
            if (targets.Count == 0) {
                return null;
            }

            Entity target;

            if (swap.active) {
                Vector2 delta = position - swap.from;
                float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

                potentialTarget.Clear();

                foreach (Entity e in targets) {
                    Vector2 delta2 = e.position - position;
                    float angle2 = Mathf.Atan2(delta2.y, delta2.x) * Mathf.Rad2Deg;

                    float angleDiff = Mathf.Abs(Mathf.DeltaAngle(angle2, angle));
                    float distance = Vector2.Distance(e.position, position);

                    potentialTarget.Add(new PotentialTarget() {
						 e = e, angle = angleDiff, distance = distance
                    });
                }

                // Candidates are ranked by angle difference, then by distance. After a swap to the
                // right (angle 0), an entity straight right (0°) beats one straight above (90°),
                // and of two entities at 0° the nearer one wins.
                target = potentialTarget.MinBy(a => a.angle, a => a.distance).e;
            } else {
                target = targets.Random();
            }

            return target;
        }
    }
}
