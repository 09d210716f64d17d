/*
 * Runs the level outcomes when only the core game is present. A win advances the saved level
 * number, plays a sound, and shows the win panel after the LastHurrah coroutine. Running out of
 * moves shows the lose panel. A loss ends the level and reloads the current one with the event
 * stream disabled during loading.
 */
using System.Collections;
using Alsanor.Coroutines;

namespace PuzzleCore
{
	class OnlyCoreGameFlow : Feature
	{
		[Inject]
		protected WinPanelView winPanelView;
		[Inject]
		protected LosePanelView losePanelView;
		[Inject]
		protected Sounds sounds;
		[Inject]
		protected Round round;
		[Inject]
		protected InitLevel initLevel;
		[Inject]
		protected User user;
		[Inject]
		protected LevelList levelList;
		[Inject]
		protected Core core;
		[Inject]
		protected Events events;

		[Default(false)]
		public bool OnLevelWon()
		{
			// The level number is 1-based and is not raised past the list's count. With 10 levels,
			// a win on level 10 keeps it at 10, so that level is replayed.
			if(user.state.currentLevelNumber < levelList.levels.Count)
			{
				user.Update(state => state.currentLevelNumber += 1);
			}

			sounds.win.Play();
			Alsanor.Coroutines.Coroutines.Start(events.LastHurrah().OnComplete(()=> winPanelView.Show()));
			return true;
		}

		public bool OnOutOfMoves()
		{
			losePanelView.Show();
			sounds.outOfMoves.Play();
			return true;
		}

		public void OnBuyExtraMoves()
		{
			// Each purchase adds five moves to the current round.
			round.availableMoves += 5;
		}

		public bool OnLevelLost()
		{
			EndLevelAndStartAgain();
			return true;
		}

		public void EndLevelAndStartAgain()
		{
			events.LevelEnded();
			Alsanor.Coroutines.Coroutines.Start(DoInitAndStartLevel());
		}

#pragma warning disable 612, 618
		public IEnumerator DoInitAndStartLevel()
		{
			Engine.DisableEventStreamForLoading();
			// Converts the 1-based level number to a list index, so level 1 loads levels[0].
			int levelIndex = user.state.currentLevelNumber - 1;
			// The event stream is re-enabled before StartLevel, so events raised while the level
			// starts are not suppressed.
			return core.InitLevel(levelList.levels[levelIndex]).OnComplete(()=> {
				Engine.EnableEventStreamAfterLoading();
				core.StartLevel();
			});
		}
#pragma warning restore 612, 618

		public void OnStartLevel()
		{
		}
	}
}
