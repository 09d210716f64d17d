/*
 * Controls a loading screen and a black overlay CanvasGroup faded with DOTween over 0.4 seconds.
 * ShowLoadingScreen records that the screen is up. Fade later picks between two paths: hiding the
 * screen behind a fade to black and back, or, when only FadeToBlack was used, just fading the
 * overlay out.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.spiritbubbles.application
{
	public class LoadingRoot : SceneRoot
	{
		public const string BLOCK_INPUT_REASON = "Loading screen";
		const float FADE_TIME = 0.4f;

		public GameObject loadingScreenRoot;
		public AnimatedLoadingLabel animatedLoadingLabel;
		public CanvasGroup fadeToBlack;
		public AnimatedLoadingLabel fadeToBlackLoadingLabel;

		private bool _showsLoadingScreen = false;

		public BlockInputToken BlockInputToken { get; set; }

		public IEnumerator FadeToBlack()
		{
			fadeToBlack.DOFade(1, FADE_TIME);
			fadeToBlackLoadingLabel.gameObject.SetActive(true);
			fadeToBlackLoadingLabel.StartAnimating("Loading");
			yield return new WaitForSeconds(FADE_TIME);
		}

		public IEnumerator ShowLoadingScreen(bool firstLoad)
		{
			_showsLoadingScreen = true;

			if(firstLoad)
			{
				fadeToBlack.alpha = 0;
				loadingScreenRoot.SetActive(true);
				animatedLoadingLabel.StartAnimating("Loading");
			}
			else
			{
				// Not the first load: the overlay is made opaque at once, so the fade to 1 only
				// waits. The screen is switched on behind black and then revealed by fading to 0.
				fadeToBlack.alpha = 1f;
				yield return fadeToBlack.DOFade(1, FADE_TIME).WaitForCompletion();
				loadingScreenRoot.SetActive(true);
				animatedLoadingLabel.StartAnimating("Loading");
				yield return fadeToBlack.DOFade(0, FADE_TIME).WaitForCompletion();
			}
		}

		public IEnumerator Fade()
		{			
			if(_showsLoadingScreen)
			{
				yield return HideLoadingScreen();
			}
			else
			{
				yield return FadeFromBlack();
			}
		}

		protected IEnumerator FadeFromBlack()
		{
			fadeToBlack.DOFade(0, FADE_TIME);
			yield return new WaitForSeconds(FADE_TIME);
		}

		protected IEnumerator HideLoadingScreen()
		{
			_showsLoadingScreen = false;

			fadeToBlack.DOFade(1, FADE_TIME);
			yield return new WaitForSeconds(FADE_TIME);
			// The label stops and the screen turns off while the overlay is fully black, which
			// hides the switch.
			animatedLoadingLabel.StopAnimating();
			loadingScreenRoot.SetActive(false);

			fadeToBlack.DOFade(0, FADE_TIME);
			yield return new WaitForSeconds(FADE_TIME);
		}
	}
}
