/*
 * Holds a list of delays set in the inspector, each with an inverted flag, for objects that also
 * carry FxDisplacementData.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
	[RequireComponent(typeof(FxDisplacementData))]
	public class FxTriggerDisplacementAfterDelays : MonoBehaviour
	{
		[Serializable]
		public struct Delay
		{
			public float timeDelay;

			public bool inverted;
		}

		public Delay[] triggerDelays;
	}
}
