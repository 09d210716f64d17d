/*
 * Polls the given StoryProgress every 0.2 seconds and writes its currency to the label. Calling
 * Configure again restarts the loop with the new progress.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using alsanor.switchcraft.application;

public class StoryProgressCurrencyPanel : MonoBehaviour
{
	public TextMeshProUGUI amountLabel;

	private StoryProgress _storyProgress;
		
	public void Configure(StoryProgress storyProgress)
	{
		_storyProgress = storyProgress;
		StopAllCoroutines();
		StartCoroutine(UpdateAmountRoutine());
	}
		
	private IEnumerator UpdateAmountRoutine()
	{
		WaitForSeconds wait = new WaitForSeconds(0.2f);
		while (true)
		{
			amountLabel.text = _storyProgress.currency.ToString();
			yield return wait;
		}
	}
}
