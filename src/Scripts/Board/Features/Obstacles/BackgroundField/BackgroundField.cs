using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>Background fields (b&lt;hitpoints&gt;): board cells whose background must be cleared. A hit that
    /// reaches the field (a match or an explosion on its cell) takes a hitpoint; at zero the field is gone, the cell
    /// plays on as a plain one and the BackgroundField objective counts it. Hidden shapes lie beneath them.</summary>
    public class BackgroundField : Feature
    {
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitField(Entity e)
        {
            if (e.definition != EntityType.Definitions.BackgroundField)
            {
                return;
            }
            e.type = EntityType.BackgroundField;
            e.hitpoints = e.ParseConfiguration(1);
            e.trickling = false;
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var sprites = levelEditorViewConfig.backgroundHitpointsView.sprites;
            var brushes = new List<ABrush>();
            for (var i = 1; i < sprites.Length; i++)
            {
                brushes.Add(new SimpleBrush(Layer.Field, EntityType.BackgroundField, EntityType.Definitions.BackgroundField, i.ToString(), sprites[i]));
            }
            brushGroups.Add(new BrushGroup("BackgroundField BrushGroup", sprites.Length > 1 ? sprites[1] : null, brushes));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = EntityType.BackgroundField, autoAmount = true });
        }
    }
}
