/*
 * Editor hook appending objectives to the possible-objectives list, as Box does.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public interface IOnLevelEditorInitPossibleObjectives
    {
        void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives);
    }
}
