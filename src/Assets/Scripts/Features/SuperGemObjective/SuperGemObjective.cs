/*
 * Defines a super gem objective type that the level editor can offer, and extension checks for
 * whether an entity counts toward it or toward "SuperGemBlast". In both cases the entity must be
 * flagged as a super gem.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public static class SuperGemObjectiveExtensions
    {
        public static bool FillsSuperGemObjective(this Objective o, Entity e)
        {
            return o.type == SuperGemObjective.ObjectiveType && e.isSuperGem;
        }

        public static bool FillsSpecialObjective(this Objective o, Entity e)
        {
            return o.type == "SuperGemBlast" && e.isSuperGem;
        }
    }

    public class SuperGemObjective : Feature
    {
        public const string ObjectiveType = "SuperGemObjective";

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective {type = ObjectiveType});
        }
    }
}
