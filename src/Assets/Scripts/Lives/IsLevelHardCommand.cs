/*
 * Reports whether a level is hard by comparing its difficulty with the first configured
 * difficulty; returns false and logs an error if that list is null or empty.
 */
using PuzzleCore;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class IsLevelHardCommand : BaseCommand
    {
        public bool Execute(int level)
        {
            bool result = false;

            Configuration config = Injector.Get<Configuration>();

            if (config.core.levelDifficulty == null || config.core.levelDifficulty.Length == 0)
            {
                UnityEngine.Debug.LogError("PuzzleCore configuration is missing at least one level difficulty!");
            }
            else
            {
                Level levelData = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(level);
                // Index 0 is treated as the hard label, so reordering levelDifficulty changes
                // which levels count as hard.
                string hardDifficulty = config.core.levelDifficulty[0];
                result = levelData.difficulty == hardDifficulty;
            }

            return result;
        }
    }
}
