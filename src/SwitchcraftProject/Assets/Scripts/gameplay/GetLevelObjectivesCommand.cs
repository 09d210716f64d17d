/*
 * Gets a level's objectives through the level-loading command and copies them into a new list, so
 * changes to the returned list leave the cached level's objectives untouched.
 */
using System.Collections.Generic;
using alsanor.switchcraft.application;
using alsanor.switchcraft.gameplay;
using alsanor.spiritbubbles.foundation;
using UnityEngine;
using PuzzleCore;

namespace alsanor.switchcraft.gameplay
{
	public class GetLevelObjectivesCommand : BaseCommand
	{
		public List<Objective> Execute(int level)
		{
			PuzzleCore.Injector.Get<ResourcesLoader>();
			var levelData = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(level);
			return new List<Objective>(levelData.objectives);
		}
	}
}
