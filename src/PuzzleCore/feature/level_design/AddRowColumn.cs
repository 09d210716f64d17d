/*
 * Adds a level editor brush group with two brushes, one for adding a row and one for adding a
 * column, each with its sprite from the injected view config.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public class AddRowColumn : Feature
    {
        [Inject] private LevelEditorViewConfig levelEditorViewConfig = null;


        [Priority(-60)] // after normal gems
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // The group's label string and sprites are passed positionally. The row brush comes
            // before the column brush.
            brushGroups.Add(new BrushGroup
                (
                    "Add Row/Column BrushGroup",
                    levelEditorViewConfig.addRowOrColumnBrushGroupSprite,
                    new List<ABrush>
                    {
                        new AddRowOrColumnBrush(AddRowOrColumnBrush.Dimension.Row,
                            levelEditorViewConfig.addRowBrushSprite),

                        new AddRowOrColumnBrush(AddRowOrColumnBrush.Dimension.Column,
                            levelEditorViewConfig.addColumnBrushSprite)
                    }
                ));
        }
    }
}
