/*
 * Entities with the definition code "r" are configured and tagged with a type name when the field
 * is set up. In the level editor they also get a prefab view, a brush group and a saved code. The
 * "r" read at setup and the "r" written on save must match, or a saved level will not load back as
 * this type.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;


namespace PuzzleCore
{

    [RequiresFeatures(typeof(Spawner), typeof(FluidTrickling))]
    public class FluidSpawnerReceiver : Spawner
    {

        public const string SPAWNER_RECEIVER_BRUSH_GROUP_NAME = "FluidSpawnerReceiver BrushGroup";


        [Inject]
        LevelEditorViewConfig levelEditorViewConfig;

        [Inject]
        BoardView boardView;

        public override void OnInitField(Entity e) {
            if (e.definition == "r") {
                ConfigureEntity(e);
                // The serializer only writes entities with exactly this type string, so changing
                // it in one place but not the other stops them being saved.
                e.type = "FluidSpawnerReceiver";
            }
        }

        public void OnStartSpawning(Entity subject) {

        }

        public override void OnValidateLevel(Level level, Grid gridOfLevel, LevelValidationResult result) {
        }

        public override void OnLevelEditorSpawningSetsChanged(List<SpawningSet> spawningSets) {
            UpdateBrushGroup(spawningSets, "FluidSpawnerReceiver", "r");
        }

        public override void OnLevelEditorInitField(Entity e) {            
            if (e.definition == "r") {
                // Any existing view is destroyed first, so re-initialising in the editor does not
                // stack a second view on the entity.
                if (e.view) {
                    e.view.Destroy();
                }
                e.view = levelEditorViewConfig.fluidSpawnerReceiverPrefab.Create<EntityView>(boardView, e.position);

                TextMeshPro label = e.view.GetComponentInChildren<TextMeshPro>();
                if (label)
                {
                    // Shows the spawning id on the label, so e.spawning must already be set here;
                    // a prefab without a TextMeshPro child just shows no id.
                    label.text = e.spawning.id.ToString();
                }

                e.view.entity = e;
                RotateViewFromDirection(e, e.view);
            }
        }

        public override void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups) {
            // The brush icon is the first SpriteRenderer found in the prefab, so the prefab must
            // contain one.
            Sprite representativeSprite = levelEditorViewConfig.fluidSpawnerReceiverPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
            brushGroup = new BrushGroup(SPAWNER_RECEIVER_BRUSH_GROUP_NAME, representativeSprite, new List<ABrush>(), null);
            brushGroups.Add(brushGroup);
        }

        public override bool OnLevelEditorSerializeEntity(Entity e, ref string serialized) {
            if (e.spawning != null && e.type == "FluidSpawnerReceiver") {
                // For example, spriteIndex 2 gives "r2" followed by the direction text. Returning
                // true marks the entity as handled; false leaves serialized unchanged.
                serialized = "r"
                    + e.spriteIndex
                    + DirectionToString(e.spawning.direction);
                return true;
            }
            return false;
        }

    }

}
