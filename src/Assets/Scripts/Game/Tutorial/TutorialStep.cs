/*
 * Serializable tutorial step holding a single text string.
 */
using System;

namespace PuzzleCore
{
	[Serializable]
	public class TutorialStep
	{
		public string text;
	}
}
