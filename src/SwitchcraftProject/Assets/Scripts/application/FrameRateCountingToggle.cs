/*
 * Reference-counts high frame rate requests for one object. The first push acquires a single token
 * from FrameRateService, and the pop that brings the count to zero or below returns it. Destroying
 * the object returns any held token and resets the count.
 */
using UnityEngine;

namespace alsanor.switchcraft.application
{
    public class FrameRateCountingToggle : MonoBehaviour
    {
        private FrameRateToken _highFrameRateToken;
        private int _highFrameRateCounter;

        private void OnDestroy()
        {
            if (_highFrameRateToken != null)
            {
                FrameRateService frameRateService = FrameRateService.Instance;
                // The service may already be gone during teardown, so the token is returned only
                // when the service still exists.
                if (frameRateService != null)
                {
                    frameRateService.PopRequestHighFrameRate(_highFrameRateToken);
                }
                _highFrameRateToken = null;
                _highFrameRateCounter = 0;
            }
        }

        public void PushHighFrameRate()
        {
            _highFrameRateCounter++;
            if (_highFrameRateCounter > 0 && _highFrameRateToken == null)
            {
                _highFrameRateToken = FrameRateService.Instance.PushRequestHighFrameRate();
            }
        }

        public void PopHighFrameRate()
        {
            // Extra pops drive the counter negative. For example, at -1 a push only brings it back
            // to 0 and acquires no token.
            _highFrameRateCounter--;
            if (_highFrameRateCounter <= 0 && _highFrameRateToken != null)
            {
                FrameRateService.Instance.PopRequestHighFrameRate(_highFrameRateToken);
                _highFrameRateToken = null;
            }
        }
    }
}
