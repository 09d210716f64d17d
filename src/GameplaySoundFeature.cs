/*
 * Forwards play requests to AudioService keyed by the name without folder or extension, so
 * "Audio/x.wav" becomes "x".
 */
using PuzzleCore;
using System.IO;

namespace alsanor.switchcraft.gameplay
{
	public class GameplaySoundFeature : Feature
	{
		public GameplaySoundFeature()
		{
		}

		public void OnRegisterAssetProxiesToPreload()
		{
		}

		public void OnLevelEditorInitialized()
		{
		}

		public void OnPlaySound(Sound sound)
		{
			AudioService.PlaySound(Path.GetFileNameWithoutExtension(sound.name));
		}
	}
}
