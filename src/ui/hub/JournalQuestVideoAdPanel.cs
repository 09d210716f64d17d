/*
 * Shows a watch-video button that dispatches watchVideoPressed when clicked, and polls the video
 * ads service every half second to decide whether the button is usable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles.foundation;
using Alsanor.Signals;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class JournalQuestVideoAdPanel : MonoBehaviour
    {
        public Button button;
        public CanvasGroup buttonCanvasGroup;
        public Signal watchVideoPressed = new Signal();
        
        private IVideoAdsService _videoAdsService;

        /// <summary>
        /// Each call adds another click listener and starts another polling loop. A click greys the
        /// button out at once, but the next poll sets it again from the service state.
        /// </summary>
        public void Configure(IVideoAdsService videoAdsService)
        {
            _videoAdsService = videoAdsService;
            button.AddClickListener(() =>
            {
                button.interactable = false;
                buttonCanvasGroup.alpha = 0.5f;
                watchVideoPressed.Dispatch();
            });
            StartCoroutine(CheckVideoAdsStatusRoutine());
        }

        private IEnumerator CheckVideoAdsStatusRoutine()
        {
            // One WaitForSeconds is reused for every pass of the loop instead of allocating a new
            // one each time.
            WaitForSeconds waitForSeconds = new WaitForSeconds(0.5f);
            
            while (true)
            {
                // Only the OffersAvailable state enables the button. The loop ends only when Unity
                // stops the coroutine, for example when this object is disabled or destroyed.
                bool canWatchVideos = _videoAdsService.GetState() == VideoAdsService.State.OffersAvailable;
                button.interactable = canWatchVideos;
                buttonCanvasGroup.alpha = canWatchVideos ? 1 : 0.5f;
                yield return waitForSeconds;
            }
        }
    }
}
