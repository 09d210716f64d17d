/*
 * Plays a creation sound for special items and a sound on reshuffle. It unmutes all sounds through
 * the injected flow when a level initializes, and resets the round's cascade counter once entities
 * settle.
 */
using PuzzleCore;
using alsanor.switchcraft.gameplay;

namespace alsanor.switchcraft.gameplay
{
	public class GameplaySoundHooks : Feature
	{
		[Inject]
		private Round _round;

		[Inject]
		private GameplayPuzzleCoreFlow _gameplayPuzzleCoreFlow;

		private readonly Sound createSwappableObjectiveRemover = new Sound("Audio/createSwappableObjectiveRemover", ".wav");

		private readonly Sound createBombGem = new Sound("Audio/createBombGem", ".wav");

		private readonly Sound createColorReplacer = new Sound("Audio/createColorReplacer", ".wav");

		private readonly Sound createLineGem = new Sound("Audio/createLineGem", ".wav");

		private readonly Sound createRainbowGem = new Sound("Audio/createRainbowGem", ".wav");

		private readonly Sound createXBombGem = new Sound("Audio/createXBombGem", ".wav");

		private readonly Sound reshuffleSound = new Sound("Audio/reshuffle", ".wav");

		public void OnLevelInitialized()
		{
			_gameplayPuzzleCoreFlow.unmuteAllSounds.Dispatch();
		}

		/// <summary>
		/// Registered with priority 1000. Items created while the round is not playing make no
		/// sound. The else-if chain plays at most one sound, so the first matching check wins.
		/// </summary>
		[Priority(1000)]
		public void OnInitItem(Entity e)
		{
			if (!_round.playing)
				return;

			if (e.IsSwappableObjectiveRemover())
				createSwappableObjectiveRemover.Play();
			else if (e.IsBombGem())
				createBombGem.Play();
			else if (e.IsColorReplacer())
				createColorReplacer.Play();
			else if (e.IsLineGem())
				createLineGem.Play();
			else if (e.IsRainbowGem())
				createRainbowGem.Play();
			else if (e.IsXBombGem())
				createXBombGem.Play();
		}

		public void OnReshuffle(Matrix<Entity> items)
		{
			reshuffleSound.Play();
		}

		public void OnEntitiesSettled()
		{
			// The cascade count starts again from zero once the board comes to rest.
			_round.cascade = 0;
		}
	}
}
