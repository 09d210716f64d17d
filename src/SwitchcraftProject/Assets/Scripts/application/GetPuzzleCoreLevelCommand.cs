/*
 * Returns the puzzle level for a 1-based level number, loading its JSON from Resources on the
 * first request and caching the parsed level on the level id entry.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using PuzzleCore;

namespace alsanor.switchcraft.application
{
	public class GetPuzzleCoreLevelCommand : BaseCommand
	{
        [Inject]
        protected LevelModel _levelModel;

		public Level Execute(int levelNumber)
		{
			// Level numbers are 1-based, so level 1 maps to list index 0.
			int levelIndex = levelNumber-1;
			LevelId levelId = _levelModel.levels.list[levelIndex];
			if (levelId.level == null)
			{
				var levelContent = Resources.Load<TextAsset>("Levels/levels/"+ levelId.id).text;
				levelId.level = JsonUtility.FromJson<Level>(levelContent);
			}
			return levelId.level;
		}
	}
}
