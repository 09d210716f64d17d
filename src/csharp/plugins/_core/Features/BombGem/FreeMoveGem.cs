/*
 * Creates free-move gems from matches that involve blockers and gives moves back when such a gem
 * is destroyed. OnProcessMatch creates a gem with definition "f" at the match's active entity, and
 * OnInitItem configures it with one free move. When a free-move gem is destroyed, OnTrigger flies
 * particles to the moves display and, after the same fly time, lowers movesMade by the gem's
 * free-move amount. The level editor hooks add one colored brush per configured sprite and a
 * free-move objective.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
    public class FreeMoveGem : Feature {
        const float PARTICLES_FLY_TIME = 1f;
        
        [Inject]
        private Pool pool;
        [Inject]
        private Grid grid;
        [Inject]
        private Events events;
        [Inject]
        private SuperGemCombos combos;
        [Inject]
        private Round round;
        [Inject]
        private BoardView boardView;
        [Inject]
        private IMovesView movesView;
        [Inject]
        private DelayedActionSystem delayedAction;

        private readonly AssetProxy<GameObject> particlesPrefab = AssetLoader.LoadLater("FX/fx_specialexplosion_01", ".prefab");

        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitItem(Entity e) {
            if (e.definition == "f") {
                EntityColor color = (EntityColor)e.ParseConfiguration();
                // Gems loaded from definition "f" always grant exactly one free move.
                ConfigureEntity(e, e.move.target, color, 1);
            }
        }

        public bool OnProcessMatch(Match match) {
            // Only matches that touch at least one blocker and whose longest line is shorter than
            // 4 create a gem. Returning true reports that this match was used.
            if (match.blockCount > 0 && match.longestLine < 4) {
                Create(match.activeEntity);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type) {
            // Only destruction of a free-move gem counts. Other triggers return false.
            if (type == TriggerType.Destroyed && IsFreeMoveGem(e)) {
                var particles = Obj.CreateGameObject(particlesPrefab, boardView, e.position);

                movesView.FlyToMovesValue(particles, PARTICLES_FLY_TIME, true);

                //fixes the increment of movesmade, happening instantly instead of 1s after 
                delayedAction.After(PARTICLES_FLY_TIME, () => {
                    // The closure captures the entity, so the amount is read when the delay ends.
                    // For example, an amount of 1 lowers movesMade by 1 after one second.
                    round.movesMade -= e.freeMoves.amount;
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Definition and configuration are set before InitItem so the "f" definition and color
        /// string reach OnInitItem. Unlike the bomb gem, no view is created here.
        /// </summary>
        private Entity Create(Entity activeEntity) {
            var e = pool.CreateEntity();
            e.definition = "f";
            e.configuration = activeEntity.color.IntToString();
            e.position = e.move.target = activeEntity.gridPosition;

            activeEntity.replaceBy = e;

            events.InitItem(e);

            return e;
        }

        public static void ConfigureEntity(Entity e, IntVector2 pos, EntityColor color, int freeMoves) {
            e.type = "FreeMoveGem";
            e.move.target = pos;
            e.position = pos;
            e.layer = Layer.Item;
            e.swappable = true;
            e.trickling = true;
            e.matchable = true;
            e.triggerBySwapping = true;
            e.triggerByDestroying = true;
            e.freeMoves.amount = freeMoves;
            e.color = color;
            e.spriteIndex = (int)color;
            e.needsSmartAssignment = (color == EntityColor.Random);
            e.lookupDefinitionForSmartAssignment = "o";
        }

        public bool IsFreeMoveGem(Entity e) {
            return e != null && e.type == "FreeMoveGem";
        }
        
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();
            AddColoredBrushes(brushes, levelEditorViewConfig.freeMoveGemSpriteView.sprites, "f");
            BrushGroup brushGroup = new BrushGroup(typeof(FreeMoveGem).Name + " BrushGroup", levelEditorViewConfig.freeMoveGemBrushGroupSprite, brushes);
            brushGroups.Add(brushGroup);
        }
        
        /// <summary>
        /// The loop index i is passed with each sprite, so brushes follow the order of the sprite
        /// array.
        /// </summary>
        private void AddColoredBrushes(List<ABrush> brushes, Sprite[] gemSprites, string definition)
        {
            for (int i = 0; i < gemSprites.Length; i++)
            {
                brushes.Add(Gem.CreateBrush("FreeMoveGem", definition, i, gemSprites[i]));
            }
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives) {
            possibleObjectives.Add(new Objective() {
                color = EntityColor.Random,
                type = "FreeMoveGem",
            });
        }
    }
}
