/*
 * Two tunable durations for hit effects: supergem merge and default dissolve.
 */
using UnityEngine;
using System;

namespace PuzzleCore
{
	/**
	 * Configuration for hiting
	 */
	[Serializable] public class HitAnimationConfig
	{
		public float supergemMergeDuration = 0.3f;
		public float defaultDissolveDuration = 0.2f;
	}
}
