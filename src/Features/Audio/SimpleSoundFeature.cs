/*
 * Gives each registered sound an asset proxy from AssetLoader.LoadLater and plays a sound's clip
 * at the world origin.
 */
using UnityEngine;

namespace PuzzleCore {
	public class SimpleSoundFeature : Feature {
		
		public void OnRegisterAssetProxiesToPreload() {
			foreach (var sound in Sounds.allSounds) {
				var assetProxy = AssetLoader.LoadLater<AudioClip>(sound.name, sound.extension);
				assetProxy.ignoreAssetNotFound = true;
				sound.clip = assetProxy;
			}
			// Emptying the list keeps a second call from touching these sounds again.
			Sounds.allSounds.Clear();
		}
		
		public void OnPlaySound(Sound sound) {
			if (Application.isPlaying &&
                sound.clip.asset != null) {
				AudioSource.PlayClipAtPoint(sound.clip.asset, Vector3.zero);
			}
		}
	}
}
