/*
 * Lose panel. Retry reports the level lost, and buying extra moves reports the purchase and sets
 * the round playing again; either choice hides the panel.
 */
using UnityEngine;
using PuzzleCore;

public class LosePanelView : View
{
	[Inject]
	private InitLevel initLevel;

	[Inject]
	private Round round;

	[Inject]
	private Events events;

	public void Show()
	{
		base.gameObject.SetActive(true);
	}

	public void OnRetryLevel()
	{
		events.LevelLost();
		base.gameObject.SetActive(false);
	}

	public void OnBuyExtraMoves()
	{
		events.BuyExtraMoves();
		round.playing = true;
		base.gameObject.SetActive(false);
	}
}
