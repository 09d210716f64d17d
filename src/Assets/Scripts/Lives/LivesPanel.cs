/*
 * Shows a lives count, a refill countdown and a button state for a Lives object, refreshed every
 * frame by a coroutine that Configure starts. The routine keeps the Lives reference and reads it
 * again each frame, so changes made elsewhere appear without reconfiguring. The label text is
 * rebuilt every frame but written to the TextMeshPro component only when it differs from the
 * cached string.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.application
{
    public class LivesPanel : MonoBehaviour
    {
        public TextMeshProUGUI amountLabel;
        public TextMeshProUGUI timerLabel;
        public Button button;

        private int _livesMax;
        private bool _isUpdating;

        /// <summary>
        /// Both caches start empty. The amount text is never empty, so the first frame always
        /// writes it.
        /// </summary>
        private string _amountTextDisplayed = string.Empty;
        private string _timerTextDisplayed = string.Empty;

        /// <summary>
        /// livesMax decides when the timer shows the countdown and when it shows Full.
        /// </summary>
        public void Configure(Lives lives, int livesMax)
        {
            _livesMax = livesMax;

            StartCoroutine(UpdateLivesRoutine(lives));
        }

        private IEnumerator UpdateLivesRoutine(Lives lives)
        {
            _isUpdating = true;

            while (_isUpdating)
            {
                UpdateLivesInternal(lives);

                yield return null;
            }
        }

        private void UpdateLivesInternal(Lives lives)
        {
            UpdateVisualsForFiniteLives(lives);
        }

        private void UpdateVisualsForFiniteLives(Lives lives)
        {
            UpdateAmountLabel(lives);
            UpdateRefillTimerLabel(lives);
            UpdateButton(lives);
        }

        private void UpdateAmountLabel(Lives lives)
        {
            amountLabel.enabled = true;
            UpdateAmountLabelText(lives.amount);
        }

        private void UpdateAmountLabelText(int amount)
        {
            var desiredText = amount.ToString();
            if (desiredText != _amountTextDisplayed)
            {
                amountLabel.text = desiredText;
                _amountTextDisplayed = desiredText;
            }
        }

        private void UpdateRefillTimerLabel(Lives lives)
        {
            string desiredText = null;
            // Below the cap the countdown is NextIncrementTime minus the current UTC time. For
            // example, 2 minutes 5 seconds remaining shows 02:05. Only the Minutes and Seconds
            // components are used, so any hours are not shown.
            if (lives.amount < _livesMax)
            {
                System.TimeSpan remaining = lives.NextIncrementTime.Subtract(System.DateTime.UtcNow);
                desiredText = string.Format("{0:D2}:{1:D2}", remaining.Minutes, remaining.Seconds);
            }
            else
            {
                desiredText = "Full";
            }

            UpdateTimerLabelText(desiredText);
        }

        private void UpdateTimerLabelText(string timerText)
        {
            if (timerText != _timerTextDisplayed)
            {
                timerLabel.text = timerText;
                _timerTextDisplayed = timerText;
            }
        }

        private void UpdateButton(Lives lives)
        {
            if (button != null)
            {
                // The button is interactable only when the amount is exactly zero.
                button.interactable = lives.amount == 0;
            }
        }
    }
}
