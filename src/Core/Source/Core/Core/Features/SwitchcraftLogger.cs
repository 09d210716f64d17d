/*
 * Forwards errors and warnings to SBDebug, while info messages are ignored because OnLogInfo has
 * an empty body.
 */
using alsanor.spiritbubbles;

namespace PuzzleCore
{
	public class SwitchcraftLogger : Feature
	{
		public SwitchcraftLogger() : base()
		{
		}

		public void OnLogInfo(string message)
		{
		}

		public void OnLogError(string message)
		{
			SBDebug.LogError(message, null);
		}

		public void OnLogWarning(string message)
		{
			SBDebug.LogWarning(message);
		}
	}
}
