/*
 * Serializable spawner animation settings, including whether spawn effects play on every spawner
 * facing the same direction.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class SpawnerAnimationConfig
	{
		public float delayBetweenSpawners;
		public bool showEffectOnAllSpawnersOfSameDirection;
	}
}
