/*
 * Implements a swappable super gem. Swapped with a colored partner, it removes every matchable
 * item of that color. Swapped with another of its kind, it hits every tile. Otherwise, under the
 * conditions in OnTrigger, it removes targetable items of the partner's type. Removers come from
 * level data with definition "c" through OnInitItem, or at runtime through Create, which the
 * power-up charge path uses. OnTrigger picks the mode, the removal methods fill the shared targets
 * list, and RemoveEntity schedules highlight flights, delayed explosions and the final hit on the
 * remover itself.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
    [RequiresFeatures(typeof(PowerUp))]
    public class ColorRemover : Feature
    {
        /// <summary>
        /// Stagger in seconds between highlight flights of successive targets; it also scales the
        /// wait before the explosions, e.g. 10 targets give 10 * 0.15 + 0.5 = 2.0 seconds.
        /// </summary>
        const float delayPerColor = 0.15f;

        readonly AssetProxy<GameObject> colorRemoverHighlightPrefab = AssetLoader.LoadLater("FX/fx_specialexplosion_01", ".prefab");

        /// <summary>
        /// Reused across triggers and refilled with Set each time, so its contents belong only to
        /// the trigger that filled them.
        /// </summary>
        private EntityList targets = new EntityList();

        [Inject] Pool pool;
        [Inject] Grid grid;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] Round round;
        [Inject] DelayedActionSystem delayedAction;
        [Inject] Events events;
        [Inject] PowerupController powerupController;

        public void OnPowerUpCharged()
        {
            var entity = Create(powerupController.SpawnPosition);
            powerupController.SpawnPowerUpOnBoard(entity);
        }

        /// <summary>
        /// A spawn candidate qualifies only if it is flagged as a possible spawn position and no
        /// entity at its grid position is blocking.
        /// </summary>
        public bool IsValidCreationEntity(Entity subject)
        {
            return subject.possibleSpawnPosition && !grid.GetEntitiesAtPosition(subject.gridPosition).Any(b => b.blocking);
        }

        public void OnInitItem(Entity e)
        {
            if (e.definition == "c")
            {
                Init(e);
            }
        }

        /// <summary>
        /// Position and move target are set to the same cell, and Init runs before the view is
        /// built so the view is created for a ColorRemover entity.
        /// </summary>
        public Entity Create(IntVector2 position)
        {
            var entity = pool.CreateEntity();
            entity.position = position;
            entity.move.target = position;
            entity.layer = Layer.Item;
            Init(entity);
            viewFactory.Create(entity);

            return entity;
        }

        /// <summary>
        /// hitable starts false, so ordinary hits leave the remover alone; it becomes hitable only
        /// in HitAllTiles or in the last delayed step of RemoveEntity.
        /// </summary>
        private void Init(Entity e)
        {
            e.type = "ColorRemover";
            e.swappable = true;
            e.trickling = true;
            e.hitable = false;
            e.triggerBySwapping = true;
            e.triggerByObjectiveRemover = true;
            e.isSuperGem = true;
        }

        /// <summary>
        /// A swap counts only if the partner exists, has bomb radius 0, can match, and is
        /// destructable, colored or another remover.
        /// </summary>
        public bool OnCheckForValidTriggerBySwapping(Entity triggeredEntity)
        {
            if (triggeredEntity.type == "ColorRemover")
            {
                Entity partner = triggeredEntity.swap.partner;
                return partner != null && partner.bomb.radius == 0 &&
                    partner.canMatch && (partner.destructable || partner.color != EntityColor.None || partner.type == "ColorRemover");
            }
            return false;
        }

        /// <summary>
        /// Handles only swap-triggered matches on a remover and returns true for them even when no
        /// branch below fires, e.g. a partner that is neither a remover nor colored while the
        /// remover is not destructable.
        /// </summary>
        public bool OnTrigger(Entity triggeredEntity, TriggerType type, Match match)
        {
            if (triggeredEntity.type == "ColorRemover" && match.type == Match.Type.TriggerBySwap)
            {
                // Branch order matters: remover plus remover clears the board before the color
                // check; color removal comes before type removal.
                if (triggeredEntity.swap.partner.type == "ColorRemover")
                {
                    HitAllTiles(triggeredEntity);
                }
                else if (triggeredEntity.swap.partner.color != EntityColor.None)
                {
                    TriggerColorRemoval(triggeredEntity, type);
                }
                else if (triggeredEntity.destructable && triggeredEntity.swap.partner.bomb.radius == 0)
                {
                    TriggerEntityRemoval(triggeredEntity);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Both removers are made hitable first, so the board sweep below also hits them; the
        /// highest valid entity on each cell is hit unless it is an empty field.
        /// </summary>
        private void HitAllTiles(Entity triggeredEntity)
        {
            triggeredEntity.hitable = true;
            triggeredEntity.swap.partner.triggered = true;
            triggeredEntity.swap.partner.hitable = true;
            for (int x = 0; x < grid.size.x; ++x)
            {
                for (int y = 0; y < grid.size.y; ++y)
                {
                    var entity = grid.GetHighestEntityIfValid(new IntVector2(x, y));
                    if (entity != null && entity.type != EntityType.EmptyField)
                    {
                        hitEntity.HitPosition(entity);
                    }
                }
            }
        }

        /// <summary>
        /// The color comes from the item now at the cell the remover was swapped from, when this
        /// was a real swap with a non-placeholder partner; otherwise from a random matchable
        /// target. targetCount -1 means every target.
        /// </summary>
        public void TriggerColorRemoval(Entity subject, TriggerType type, int targetCount = -1)
        {
            var colorToRemove = EntityColor.None;
            var activeEntity = (Entity)null;

            if (type == TriggerType.Swap && subject.swap.active && subject.swap.partner.type != EntityType.Placeholder)
            {
                var e = grid.GetItemIfValid(subject.swap.from);
                if (e != null)
                {
                    colorToRemove = e.color;
                    activeEntity = e;
                }
            }

            if (colorToRemove == EntityColor.None)
            {
                // Fallback: filters targets to matchable items and picks one at random; if none
                // exist, nothing is removed, but neighbors are still hit and the sound still
                // plays.
                var randomTarget = this.targets.Set(a => a.canMatch).Random();
                if (randomTarget != null)
                {
                    colorToRemove = randomTarget.color;
                    activeEntity = subject;
                }
            }

            if (colorToRemove != EntityColor.None)
            {
                this.targets.Set(item => item.canMatch && item.color == colorToRemove);
                RemoveEntity(subject, targetCount, activeEntity, this.targets);
            }

            // Neighbors are hit whether or not any color was found.
            hitEntity.HitNeighbors(subject);
            sounds.colorRemover.Play();
        }

        /// <summary>
        /// Same flow as TriggerColorRemoval but keyed on the partner's type and
        /// colorRemover.targetable, with no random fallback, so without an active swap only the
        /// neighbors are hit.
        /// </summary>
        public void TriggerEntityRemoval(Entity subject, int targetCount = -1)
        {
            string typeToRemove = null;
            var activeEntity = (Entity)null;

            if (subject.swap.active && subject.swap.partner.type != EntityType.Placeholder)
            {
                var e = grid.GetItemIfValid(subject.swap.from);
                if (e != null)
                {
                    typeToRemove = e.type;
                    activeEntity = e;
                }
            }

            if (typeToRemove != null)
            {
                this.targets.Set(item => item.colorRemover.targetable && item.type == typeToRemove);
                RemoveEntity(subject, targetCount, activeEntity, this.targets);
            }

            hitEntity.HitNeighbors(subject);
            sounds.colorRemover.Play();
        }

        /// <summary>
        /// Locks the remover so it no longer interacts or falls, and builds one ColorRemoval match,
        /// credited to activeEntity, that every target explosion receives in its HitContext.
        /// </summary>
        private void RemoveEntity(Entity colorRemover, int maxCount, Entity activeEntity, EntityList targets)
        {
            colorRemover.interactable = false;
            colorRemover.trickling = false;

            // With maxCount -1 every target is used; otherwise only the first maxCount in list
            // order.
            var actualTargetCount = maxCount == -1 ? targets.Count : maxCount;
            var match = new Match();
            match.activeEntity = activeEntity;
            match.type = Match.Type.ColorRemoval;
            match.entities = targets.ToList();
            
            int colorCount = 0;
            float delay = actualTargetCount * delayPerColor + 0.5f;
            
            for (int i = 0; i < actualTargetCount; i++)
            {
                var target = targets[i];
                var view = (GameObject)null;

                if (target.view != null)
                {
                    // The highlight is parented to the target's view at the remover's offset, then
                    // tweened to local zero in 0.3s, so it flies from the remover to the target;
                    // colorCount only advances for targets with views, so the stagger has no gaps.
                    view = Obj.CreateGameObject(colorRemoverHighlightPrefab, target.view.gameObject, colorRemover.position - target.position);
                    view.transform.DOLocalMove(Vector3.zero, 0.3f).SetDelay(colorCount++ * delayPerColor);
                }

                // Every target explodes at the same delay, after the last staggered flight has had
                // time to finish.
                target.After(delay, e =>
                {
                    explosions.Explode(e, true, 1, 0.4f, new HitContext { match = match });
                });

                if (view != null)
                {
                    // The highlight outlives the explosion by 0.2s before it is destroyed.
                    target.After(delay + 0.2f, e => Obj.Destroy(view));
                }
            }

            colorRemover.After(delay, e =>
            {
                sounds.explosion.Play();
            });

            // The remover becomes hitable and is hit 0.4s after the explosions, which ends its own
            // life.
            delayedAction.After(delay + 0.4f, delegate
            {
                colorRemover.hitable = true;
                hitEntity.HitPosition(colorRemover);
            });
        }

        /// <summary>
        /// In the editor the brush goes just before the last brush of the "Bomb" group if that
        /// group exists, else into a new group of its own.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var bombBrushGroup = brushGroups.Find(e => e.name == "Bomb");
            if (bombBrushGroup != null)
            {
                var _prefab = AssetLoader.Load<GameObject>("Entities/ColorRemover");
                bombBrushGroup.brushes.Insert(bombBrushGroup.brushes.Count - 1, new SimpleBrush(Layer.Item, "ColorRemover", "c", string.Empty, _prefab.GetComponent<SpriteRenderer>().sprite));
            }
            else
            {
                brushGroups.AddSimpleBrushGroup(Layer.Item, "ColorRemover", "c");
            }
        }
    }
}
