/*
 * Animates a loading label by appending three dots to the given text and revealing them one at a
 * time. It steps every 0.1 seconds of real time, so it keeps running when the time scale is zero.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
	public class AnimatedLoadingLabel : MonoBehaviour
	{
		public TextMeshProUGUI label;
		private bool _isLoadingIndicatorAnimating;

		/// <summary>
		/// Falls back to a TextMeshProUGUI on the same object when no label is assigned. A call
		/// made while already animating is ignored.
		/// </summary>
		public void StartAnimating(string locaKey)
		{
			if (label == null)
			{
				label = GetComponent<TextMeshProUGUI>();
				if(label == null)
				{
					SBDebug.LogError("Unconfigured AnimatedLoadingLabel: " + gameObject.name);
				}
			}

			if(label != null && !_isLoadingIndicatorAnimating)
			{
				StartCoroutine(LoadingIndicatorRoutine(locaKey));
			}
		}

		private IEnumerator LoadingIndicatorRoutine(string locaKey)
		{
			_isLoadingIndicatorAnimating = true;
			string labelText = locaKey + "...";
			const string dots = "...";

			int loop = 0;
			int loopLimit = dots.Length;
			// Set the initial state of label text.
			label.text = labelText;

			while (_isLoadingIndicatorAnimating)
			{
				// loop counts 3, 2, 1, 0 and then wraps back to 3, hiding that many trailing
				// characters, so the label cycles through zero to three dots.
				loop--;
				if(loop < 0)
				{
					loop = loopLimit;
				}

				label.maxVisibleCharacters = labelText.Length - loop;

				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		/// <summary>
		/// The routine ends at its next wake-up after this flag is cleared.
		/// </summary>
		public void StopAnimating()
		{
			_isLoadingIndicatorAnimating = false;
		}
	}
}
