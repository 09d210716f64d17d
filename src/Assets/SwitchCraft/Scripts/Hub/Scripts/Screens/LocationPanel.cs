/*
 * Sets up a full-screen location backdrop for dialogue steps and toggles its blur animation. Awake
 * scales the renderer once for the screen shape. Each Configure call first prepares the renderer's
 * material on first use, then swaps the texture and fades it in from black only when the location
 * changes, plays a matching sound if one exists, and runs the blur-on or blur-off clip only when
 * the wanted blur state differs from the current one. OnDestroy frees the material instance.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Alsanor.Signals;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class LocationPanel : MonoBehaviour
	{
		public MeshRenderer locationRenderer;
		public Animation thisAnimation;
		public AnimationClip blurOnClip;
		public AnimationClip blurOffClip;

		/// <summary>
		/// Remembers the last shown location so repeated steps in the same place skip the reload,
		/// the fade and the sound.
		/// </summary>
		string _lastLocation = null;
		bool _isBlurred = false;
		bool _isInitialized = false;
        /// <summary>
        /// Reading Renderer.material gives this renderer its own material instance, so color and
        /// blur changes don't touch the shared asset; OnDestroy must free it.
        /// </summary>
        Material _materialCopy;
        private const string COLOR_PROPERTY = "_Color";

        protected void Awake()
		{
			// Screens narrower than 16:9 in this ratio get the backdrop enlarged, e.g. 1536x2048
			// gives 1.333, so the scale factor is 1.778 / 1.333 ≈ 1.333.
			float aspectRatio = (float)Screen.height / (float)Screen.width;

			if(aspectRatio < (16f / 9f))
			{
				float scaleFactor = (16f / 9f) / aspectRatio;

				// scale to fit width
				locationRenderer.transform.localScale = scaleFactor * locationRenderer.transform.localScale;
			}
		}

		public void Configure(DialogueStepConfig dialogueStep, List<SoundReferenceConfig> locationSounds)
		{
		    // Resets color, spread and blur once, before any step changes them.
		    if (!_isInitialized)
		    {
		        _materialCopy = this.locationRenderer.material;
		        _materialCopy.SetColor(COLOR_PROPERTY, Color.white);
		        _materialCopy.SetFloat("_Spread", 0);
		        _materialCopy.SetFloat("_Blur", 0);
                _isInitialized = true;
            }

		    string location = dialogueStep.location;

		    // Null or empty locations keep the current backdrop.
		    if (!string.IsNullOrEmpty(location) && location != _lastLocation)
			{
				this.locationRenderer.material.mainTexture = Resources.Load<Texture2D>("Story/Locations/" + location);

				_lastLocation = location;

			    // Starts at black and tweens to white over 0.6 seconds, a fade-in of the new
			    // texture.
			    _materialCopy.SetColor(COLOR_PROPERTY, Color.black);
                _materialCopy.DOColor(Color.white, COLOR_PROPERTY, 0.6f);

                SoundReferenceConfig locationSound = locationSounds.Find (s => s.soundKey == location);

				if (null != locationSound)
					AudioService.PlaySound (locationSound.soundValue);
			}

			StoryConstants.Action action = dialogueStep.GetAction();
			bool shouldBeBlurred = dialogueStep.isVisible || 
				action == StoryConstants.Action.SelectAvatar ||
				action == StoryConstants.Action.FindObject   ||
				action == StoryConstants.Action.DrawSymbol   ||
				action == StoryConstants.Action.ShowItem     ||
				action == StoryConstants.Action.UnlockDecoration;

			// Only a change of state restarts a clip, so consecutive steps with the same blur need
			// don't replay the animation.
			if (this._isBlurred != shouldBeBlurred)
			{
				this.thisAnimation.Stop();
				this.thisAnimation.clip = shouldBeBlurred ? this.blurOnClip : this.blurOffClip;
				this.thisAnimation.Play();

				this._isBlurred = shouldBeBlurred;
			}
		}

	    void OnDestroy()
	    {
	        if (_materialCopy != null)
	        {
	            Destroy(_materialCopy);
	        }
	    }
	}
}
