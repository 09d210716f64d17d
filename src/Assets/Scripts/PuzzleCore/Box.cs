/*
 * The box feature's lifecycle runs in three steps. OnInitCover turns a cover entity with a box
 * definition code into a typed, hittable box. OnLevelInitialized locks the item under every box,
 * and OnEntityDestroyed unlocks it again through CoverController. In the level editor it supplies
 * the box brushes and objectives, and it exposes CoverFilters, which Chain, DirtWithItem and Ice
 * reuse for their brushes.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>Boxes, covers that lock the item beneath until destroyed: Box (b), ColorBox (B, of a colour), GoldBox
    /// (g) and TransparentBox (p, the item shows through). Each takes hits, from adjacent matches too, and counts
    /// toward its objective when destroyed.</summary>
    public class Box : Feature
    {
        [Inject] private Pool pool;
        [Inject] private CoverController coverController;
        [Inject] private Configuration configuration;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;

        /// <summary>
        /// Maps level-file definition codes to entity types; IsBox looks up the values and
        /// OnInitCover looks up the keys.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { EntityType.Definitions.Box, EntityType.Box },
            { EntityType.Definitions.ColorBox, EntityType.ColorBox },
            { EntityType.Definitions.GoldBox, EntityType.GoldBox },
            { EntityType.Definitions.TransparentBox, EntityType.TransparentBox }
        };

        static bool IsBox(Entity e)
        {
            // Both the cover layer and a mapped type are required, so a non-cover entity of the
            // same type is not treated as a box.
            return e.layer == Layer.Cover && e.type != null && types.ContainsValue(e.type);
        }

        public void OnInitCover(Entity e)
        {
            string type;
            // Definitions not in the map are left untouched, so other cover features can
            // initialize them.
            if (e.definition == null || !types.TryGetValue(e.definition, out type))
            {
                return;
            }
            e.type = type;
            e.blocking = true;
            e.hitBlocking = true;
            e.hittableByNeighbors = true;
            e.trickling = false;
            // For a colour box the colour comes from the entity's configuration, and its integer
            // value becomes the sprite index. A colour box always has a single hitpoint.
            if (type == EntityType.ColorBox)
            {
                e.color = (EntityColor)e.ParseConfiguration();
                e.spriteIndex = (int)e.color;
                e.hitpoints = 1;
                e.dissolveDuration = configuration.core.animations.colorBox.dissolveDuration;
            }
            else
            {
                // Other boxes read their hitpoints from the configuration, with 1 as the fallback.
                e.hitpoints = e.ParseConfiguration(1);
                e.dissolveDuration = configuration.core.animations.box.dissolveDuration;
            }
        }

        public void OnLevelInitialized()
        {
            foreach (var e in pool.entities)
            {
                if (IsBox(e))
                {
                    // This runs after the whole level is built, so the item beneath each box can
                    // be found and locked.
                    coverController.LockItemUnderCover(e);
                }
            }
        }

        public void OnEntityDestroyed(Entity e)
        {
            if (IsBox(e))
            {
                // Destroying a box frees its item; without this call the item would stay locked.
                coverController.UnlockItemUnderCover(e);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var filters = CoverFilters();
            brushGroups.AddSimpleBrushGroup(Layer.Cover, EntityType.Box, EntityType.Definitions.Box, filters);
            brushGroups.AddSimpleBrushGroup(Layer.Cover, EntityType.GoldBox, EntityType.Definitions.GoldBox, filters);
            brushGroups.AddSimpleBrushGroup(Layer.Cover, EntityType.TransparentBox, EntityType.Definitions.TransparentBox, filters);

            var sprites = levelEditorViewConfig.colorBoxSpriteView.sprites;
            var brushes = new List<ABrush>();
            // Starts at 1, so sprite 0 gets no brush. The brush configuration i is the value that
            // OnInitCover later parses as the EntityColor, which keeps the sprite index and the
            // colour in step.
            for (var i = 1; i < sprites.Length; i++)
            {
                brushes.Add(new SimpleBrush(Layer.Cover, EntityType.ColorBox, EntityType.Definitions.ColorBox, i.ToString(), sprites[i], filters));
            }
            brushGroups.Add(new BrushGroup("ColorBox BrushGroup", levelEditorViewConfig.colorBoxBrushGroupSprite, brushes));
        }

        public static FilterRule[] CoverFilters()
        {
            // A field-layer rule listing BackgroundField and HeatField as Allowed, and an
            // item-layer IsEmpty rule for gems; FilterRule decides how they apply.
            return new[]
            {
                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, EntityType.BackgroundField, EntityType.HeatField),
                FilterRule.Create(Layer.Item, EntityType.Definitions.Gem, FilterRule.Type.IsEmpty)
            };
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = EntityType.Box, autoAmount = true });
            possibleObjectives.Add(new Objective { type = EntityType.GoldBox, autoAmount = true });
            possibleObjectives.Add(new Objective { type = EntityType.TransparentBox, autoAmount = true });
            // Adds one ColorBox objective per configured colour, each with autoAmount set.
            foreach (var color in configuration.core.colors)
            {
                possibleObjectives.Add(new Objective { type = EntityType.ColorBox, color = color, autoAmount = true });
            }
        }
    }
}
