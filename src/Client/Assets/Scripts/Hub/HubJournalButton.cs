/*
 * Sets up the hub's journal button from quest flags. It hides the whole button when there are no
 * next quests, turns the new and beatable badges on, and runs a sheen while any of them applies.
 * It can also tween the button and badges in with DOTween. The last Data is kept so that a later
 * video-ad update leaves the new badge alone while a new quest already keeps it on.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HubJournalButton : MonoBehaviour
{
	public Button button;
	public GameObject somethingNewBadge;
	public GameObject beatableQuestBadge;
	public CanvasGroup canvasGroup;
	public UISheen sheen;

	public struct Data
	{
		public bool hasNextQuests;
		public bool hasNewQuest;
		public bool hasBeatableQuest;
		public bool hasVideoAdReady;
		public bool animateNew;
		public bool animateBeatable;
		public bool animateIn;
	}
	
	public float animationDelay = 1.5f;
	
	private Data _data;
	
	public void Configure(Data data)
	{
		gameObject.SetActive(data.hasNextQuests);
		if (data.hasNextQuests)
		{
			button.interactable = true;
			somethingNewBadge.SetActive(data.hasNewQuest || data.hasVideoAdReady);
			beatableQuestBadge.SetActive(data.hasBeatableQuest);
			if (data.hasNewQuest || data.hasBeatableQuest || data.hasVideoAdReady)
			{
				sheen.StartSheen(data.animateIn ? animationDelay : 0f);
			}
			else
			{
				sheen.StopSheen();
			}
		}

		if (data.animateIn)
		{
			AnimateIn();
		}

		// With animateIn and the default 1.5 delay, badges pop at 1.5 - 0.3 + 0.8 = 2.0 seconds,
		// just after the button's 0.4 second tween ends at 1.9. Otherwise they pop at 0.8.
		float delay = (data.animateIn ?  animationDelay - 0.3f : 0f) + 0.8f; 
		if (data.animateNew && data.hasNewQuest)
		{
			AnimateBadge(somethingNewBadge.transform, delay);
		}
		if (data.animateBeatable && data.hasBeatableQuest)
		{
			AnimateBadge(beatableQuestBadge.transform, delay);
		}

		_data = data;
	}

	private void AnimateBadge(Transform badge, float delay)
	{
		badge.localScale = Vector3.zero;
		badge.DOScale(Vector3.one, 0.25f)
			.SetEase(Ease.OutBack)
			.SetDelay(delay);
	}

	private void AnimateIn()
	{
		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.4f)
			.SetDelay(animationDelay);
		transform.localScale = Vector3.one / 2f;
		transform.DOScale(Vector3.one, 0.4f)
			.SetEase(Ease.OutBack)
			.SetDelay(animationDelay);
	}

	public void ConfigureVideoAdBadge(bool hasVideoAdReady)
	{
		// A new quest already forces the badge on, so the ad state only matters when there is
		// none.
		if (!_data.hasNewQuest)
		{
			somethingNewBadge.SetActive(hasVideoAdReady);
		}
	}
}
