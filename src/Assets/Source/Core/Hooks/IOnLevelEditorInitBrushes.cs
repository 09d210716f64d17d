/*
 * Editor hook appending brush groups to a shared list, as Box does.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public interface IOnLevelEditorInitBrushes
    {
        void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups);
    }
}
