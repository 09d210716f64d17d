/*
 * Creates a swappable special item from short matches that touch blocks. When the item triggers,
 * it sends a flying effect to one chosen target and explodes it. OnProcessMatch calls Create,
 * OnTrigger calls Execute for "BlockerRemover" entities, and Execute relies on FindTarget.
 * FindTarget refills the shared targets field on each call.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
    internal class BlockerRemover : Feature
    {
        [Inject]
        private Pool pool;

        [Inject]
        private Round round;

        [Inject]
        private Explosions explosions;

        [Inject]
        private HitEntity hitEntity;

        [Inject]
        private ViewFactory viewFactory;

        [Inject]
        private Sounds sounds;

        [Inject]
        private DelayedActionSystem delayedAction;

        private EntityList targets = new EntityList();
        private readonly AssetProxy<GameObject> flyingObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingObjectiveRemover", ".prefab");

        public bool OnProcessMatch(Match match)
        {
            // Claims the match only when it touched blocks and its lines total fewer than five
            // entities; otherwise it returns false so the match is not consumed.
            if (match.blockCount > 0 && match.totalLineLength < 5)
            {
                Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type)
        {
            if (e.type == "BlockerRemover")
            {
                Execute(e);
                return true;
            }

            return false;
        }

        public Entity Create(IntVector2 pos)
        {
            var e = pool.CreateEntity(true);
            e.type = "BlockerRemover";
            e.move.target = pos;
            e.position = pos;
            e.layer = Layer.Item;
            e.swappable = true;
            e.trickling = true;
            e.triggerBySwapping = true;
            e.triggerByDoubleTapping = true;
            e.triggerByDestroying = true;
            viewFactory.Create(e);
            return e;
        }

        private void Execute(Entity subject)
        {
            // The remover hits its own cell first, even when no target is found afterwards.
            hitEntity.HitPosition(subject, 1, 0f, new HitContext());
            var target = FindTarget(subject);
            if (target == null)
            {
                return;
            }

            GameObject giver = null;
            if (target.view != null)
            {
                // The effect is parented to the target's view and starts at the remover's offset
                // from it. Tweening its local position to zero over 0.3 s flies it onto the
                // target.
                giver = Obj.CreateGameObject(flyingObjectiveRemoverPrefab, target.view.gameObject, subject.position - target.position, new Quaternion());
                giver.transform.DOLocalMove(Vector3.zero, 0.3f);
            }

            // The explosion delay matches the 0.3 s flight, so the target blows up on arrival. The
            // effect object is destroyed later, at 0.5 s.
            target.After(0.3f, e => explosions.Explode(e, false, 1, 0.4f));

            if (giver != null)
            {
                delayedAction.After(0.5f, () => Obj.Destroy(giver));
            }

            // The sound plays only when a target was found.
            sounds.objectiveRemover.Play();
        }

        private Entity FindTarget(Entity subject)
        {
            Entity target = null;
            var pos = subject.gridPosition;
            // First choice: hittable entities on other cells that either block, or whose objective
            // type (objectiveType, else type) still has an objective below its target amount.
            targets.Set(e => (e.blocking || round.objectiveProgress.Any(a => a.type == (e.objectiveType ?? e.type) && a.currentAmount < a.targetAmount)) && e.canBeHit && e.gridPosition != pos);
            if (targets.Count == 0)
            {
                // If none qualify, any matchable entity on another cell will do.
                targets.Set(e => e.canMatch && e.gridPosition != pos);
            }

            if (targets.Count == 0)
            {
                return null;
            }

            if (subject.swap.active)
            {
                // After a swap, picks the target whose direction is closest in angle to the swap
                // direction. For a swap to the right (0°), a target at offset (4,1) is about 14°
                // off and beats one straight up at 90°. Ties keep the first one found.
                var dir = (Vector2)(subject.position - subject.swap.from);
                float swapangle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                float smallestdelta = float.MaxValue;
                foreach (var blocker in targets)
                {
                    var otherDir = (Vector2)(blocker.position - subject.position);
                    float dangle = Mathf.Atan2(otherDir.y, otherDir.x) * Mathf.Rad2Deg;
                    float delta = Mathf.Abs(Mathf.DeltaAngle(dangle, swapangle));
                    if (delta < smallestdelta)
                    {
                        smallestdelta = delta;
                        target = blocker;
                    }
                }
            }
            else
            {
                // Without a swap, the target is chosen at random.
                target = targets.Random();
            }

            return target;
        }
    }
}
