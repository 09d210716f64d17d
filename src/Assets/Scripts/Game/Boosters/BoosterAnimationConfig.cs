/*
 * Serializable booster delays; BoosterFeature uses each one both as the entity freeze time and as
 * the delay before the booster's action runs.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class BoosterAnimationConfig
	{
		public float crossDelay = 0.63f;
		public float rainbowDelay = 0.63f;
		public float tileDestroyDelay = 0.63f;
		public float tileHitDelay = 0.63f;
	}
}
