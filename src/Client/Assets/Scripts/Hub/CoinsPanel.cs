/*
 * Shows the player's coin count from a UserProgress in a label, either by polling it every 0.2
 * seconds or on explicit Refresh calls, and can also count the label between two values. Configure
 * must run before anything that calls Refresh. Polling and counting share this component's
 * coroutines, so starting either one stops the other.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.application
{
	public class CoinsPanel : MonoBehaviour
	{
		public Image coinsImage;
		public TextMeshProUGUI amountLabel;
		public Button button;
		
		private UserProgress _userProgress;
		private int _amount = int.MinValue;
		
		public void Configure(UserProgress userProgress, bool isAutoUpdating = true)
		{
			_userProgress = userProgress;
			SetAutoUpdate(isAutoUpdating);

			if (!isAutoUpdating)
			{
				Refresh();
			}
		}

		public void SetAutoUpdate(bool isAutoUpdating)
		{
			StopAllCoroutines();
			
			if (isAutoUpdating)
			{
				StartCoroutine(UpdateAmountRoutine());
			}
		}
		
		private IEnumerator UpdateAmountRoutine()
		{
			WaitForSeconds wait = new WaitForSeconds(0.2f);
			while (true)
			{
				Refresh();
				yield return wait;
			}
		}

		public void Refresh()
		{
			if (_amount != _userProgress.coins)
			{
				amountLabel.text = _userProgress.coins.ToString();
			}
		}

		/// <summary>
		/// This also stops the polling routine, so after the count ends the label stays at the
		/// target until SetAutoUpdate or Refresh is called again.
		/// </summary>
		public void AnimateFromTo(int from, int to, float duration, float delay)
		{
			StopAllCoroutines();
			StartCoroutine(AnimateFromToRoutine(from, to, duration, delay));
		}

		private IEnumerator AnimateFromToRoutine(int from, int to, float duration, float delay)
		{
			amountLabel.text = from.ToString();
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			int numSteps = 20;
			// Integer division drops the remainder: counting 100 to 150 gives a step of 2, so the
			// last loop step shows 140 and the final assignment below jumps to 150.
			int step = (to - from) / numSteps;
			for (int i = 1; i <= numSteps; i++)
			{
				yield return new WaitForSeconds(duration / numSteps);
				amountLabel.text = (from + i * step).ToString();
			}

			amountLabel.text = to.ToString();
		}
	}
}
