/*
 * Serializable tuning values for the last-hurrah sequence: turn counts, waits between supergem
 * spawns and hits, and factors applied when tapped.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class LastHurrahConfig
	{
		public int firstTurnAmount = 4;
		public int maxTurns = 3;
		public int absoluteMaxTurns = 5;
		public float waitBetweenSupergemSpawns = 0.25f;
		public float spawnFxTimePerUnit = 0.1f;
		public float waitBetweenSupergemHits = 0.1f;

		public float speedUpSpwaningWhenTapped = 2f;
		public float speedUpTricklingWhenTapped = 1f;
		public float createFactorWhenTapped = 2f;
	}
}
