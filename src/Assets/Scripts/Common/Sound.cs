/*
 * A named sound that registers itself with Sounds when constructed and plays by passing itself to
 * the Events service.
 */
using UnityEngine;

namespace PuzzleCore
{

	public class Sound
	{
		public string name;
		public string extension;
		Events events;
		public AssetProxy<AudioClip> clip;

		public Sound(string name, string extension = ".wav")
		{
			this.name = name;
			this.extension = extension;

			Sounds.AddSound(this);
		}

		public void Play()
		{
			// Events is fetched from Injector on the first Play and kept for later calls.
			events = events ?? Injector.Get<Events>();
			events.PlaySound(this);
		}
	}

}
