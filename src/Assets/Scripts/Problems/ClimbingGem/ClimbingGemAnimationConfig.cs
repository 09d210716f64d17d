/*
 * Serializable climbing-gem animation settings: a damage label delay and a dissolve duration.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class ClimbingGemAnimationConfig
	{
		public float flyingDamageLabelDelay = 0.5f;
		public float dissolveDuration = 0.3f;
	}
}
