/*
 * Small injected commands that derive level data. CapLevelCommand clamps a level number to the
 * number of levels in LevelModel. GetCurrentLevelCappedCommand applies that clamp to the player's
 * current story level. GetClassNameCommand maps a puzzle level's objectives and grid items to a
 * display name.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
	public class CapLevelCommand : BaseCommand
	{
		[Inject]
		protected LevelModel _levelModel;
		
		public int Execute(int level)
		{
			int max = _levelModel.levels.Count;
			// The clamp works only from above: with 100 levels, 120 becomes 100, while zero or
			// negative values pass through unchanged.
			return UnityEngine.Mathf.Min(level, max);
		}
	}

	public class GetClassNameCommand : BaseCommand
	{
		[Inject]
		protected UserDataModel _userDataModel;
		
		/// <summary>
		/// The checks run in a fixed priority and the first match wins. For example, a level with
		/// both ClimbingGem and Gold objectives yields "Magic Defense". The grid "Gg" check sits
		/// between HiddenShape and SpreadingField, and "Spells" is the fallback.
		/// </summary>
		public string Execute(int level)
		{
			PuzzleCore.Level puzzleLevel = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(level);
			var objectives = new System.Collections.Generic.List<PuzzleCore.Objective>(puzzleLevel.objectives);
			if(objectives.Find(obj => obj.type == "ClimbingGem") != null)
			{
				return "Magic Defense";
			}
			if(objectives.Find(obj => obj.type == "HiddenShape") != null)
			{
				return "Divination";
			}
			bool hasGemGrower = false;
			System.Linq.Enumerable.ToList(puzzleLevel.items).ForEach(row => {
				if(row.Contains("Gg")) 
				{
					hasGemGrower = true;
				}
			});
			if(hasGemGrower)
			{
				return "Alchemy";
			}
			if(objectives.Find(obj => obj.type == "SpreadingField") != null)
			{
				return "Herbology";
			}
			if(objectives.Find(obj => obj.type == "DropItem") != null)
			{
				return "Potion Brewing";
			}
			if(objectives.Find(obj => obj.type == "Gold") != null)
			{
				return "Artifacts";
			}
			if(objectives.Find(obj => obj.type == "QueueObjective") != null)
			{
				return "Charms";
			}
			return "Spells";
		}
	}

	public class GetCurrentLevelCappedCommand : BaseCommand
	{
		[Inject]
		protected UserDataModel _userDataModel;
		
		public int Execute()
		{
			int level = _userDataModel.progress.storyProgress.GetCurrentLevel();
			return _commandFactory.Get<CapLevelCommand>().Execute(level);
		}
	}
}
