/*
 * Turns small matches into colour-remover fragments and fuses them into a colour remover. Each
 * qualifying match spawns a fragment whose prefab number is the count of fragments already on the
 * board. When two already exist, Fuse slides their views into the new one and, after moveDuration,
 * replaces all of them with a colour remover. Triggering a fragment runs a colour removal with
 * targetCount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
    class ColorRemoverFragment : Feature {
        [Inject] Pool pool;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] ColorRemover colorRemover;
        [Inject] Grid grid;
        [Inject] DelayedActionSystem delayedAction;

        /// <summary>
        /// Filled before the new fragment is created, so it holds only the fragments already
        /// present.
        /// </summary>
        readonly EntityList fragments = new EntityList();

        const int targetCount = 3;
        const int fusionCount = 3;
        const float moveDuration = 0.7f;

        readonly AssetProxy<GameObject> fusionEffectPrefab = AssetLoader.LoadLater("FX/fx_ice_break", ".prefab");

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                fragments.Set(item => item.type == "ColorRemoverFragment", useDefaultFilter: true);

                // With 0, 1 or 2 fragments present, the prefab is ColorRemoverFragment0, 1 or 2;
                // at 2, the fragments fuse.
                Entity currentFragment = CreateFragment(match.activeEntity.gridPosition, fragments.Count);

                if (fragments.Count >= fusionCount - 1) {
                    Fuse(fragments, currentFragment);
                }

                return true;
            }

            return false;
        }

        void Fuse(EntityList previousFragments, Entity currentFragment) {
            List<Entity> fused = new List<Entity>();
            // Entities leave the pool at once, but their views live on, reparented under the new
            // fragment and sliding to its origin until the delayed cleanup.
            foreach (Entity e in previousFragments) {
                fused.Add(e);
                pool.DestroyEntity(e);
                e.view.transform.SetParent(currentFragment.view.transform);
                e.view.MoveView(Vector2.zero, moveDuration);
            }

            // Once the slide ends, the new fragment is removed too, and a colour remover with the
            // break effect takes its cell.
            delayedAction.After(moveDuration, () => {
                foreach (Entity e in fused) {
                    e.view.DestroyView();
                }

                pool.DestroyEntity(currentFragment);
                currentFragment.view.DestroyView();
                
                Entity colorRemover = this.colorRemover.Create(currentFragment.gridPosition);
                Obj.CreateGameObject(fusionEffectPrefab, colorRemover.view.gameObject);
            });            
        }

        public bool OnTrigger(Entity subject, TriggerType type) {
            if (subject.type == "ColorRemoverFragment") {
                colorRemover.TriggerColorRemoval(subject, type, targetCount);
                return true;
            }

            return false;
        }

        public Entity CreateFragment(IntVector2 pos, int index) {
            Entity entity = pool.CreateEntity(addToEntityList: true);

            entity.type = "ColorRemoverFragment";
            entity.prefab = "ColorRemoverFragment" + index;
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
    }
}
