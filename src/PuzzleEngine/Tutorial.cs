/*
 * Shows the current level's tutorial text. The step counter resets on level init and advances on
 * every processed match, and the text is cleared once past the last step or when the level has no
 * steps.
 */
namespace PuzzleCore
{
	public class Tutorial :
		Feature
	{
		[Inject]
		private TutorialView view;
		
		[Inject]
		private Round round;

		public void OnLevelInitialized()
		{
			round.currentTutorialStep = 0;
			Update();
		}

		public bool OnProcessMatch(Match match)
		{
			round.currentTutorialStep++;
			Update();
			return false;
		}

		
		private void Update()
		{
			Level level = round.currentLevel;
			
			if (level.tutorialSteps != null && round.currentTutorialStep < level.tutorialSteps.Count)
			{
				view.text = level.tutorialSteps[round.currentTutorialStep].text;
			}
			else
			{
				view.text = string.Empty;
			}

		}
	}

}
