/*
 * Shows or hides the hub's level-start button and sets its number and its normal or hard sprite.
 * When drawAttention is set, it fades and scales the button in after animationDelay and schedules
 * its sheen with the same extra delay.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
	public class HubStartLevelButton : MonoBehaviour
	{
		public Sprite normalLevelSprite;
		public Sprite hardLevelSprite;
		public Image image;
		public Button button;
		public TextMeshProUGUI levelLabel;
		public CanvasGroup canvasGroup;
		public UISheen sheen;

		public float animationDelay = 1.5f;

		public void Configure(int level, bool isHard, bool isEnabled, bool drawAttention)
		{
			gameObject.SetActive(isEnabled);
			if (isEnabled)
			{
				button.interactable = true;
				levelLabel.text = level.ToString();
				image.sprite = isHard ? hardLevelSprite : normalLevelSprite;

				if (drawAttention)
				{
					AnimateIn();
					sheen.StartSheen(animationDelay);
				}
			}
		}
		
		private void AnimateIn()
		{
			// The button starts at half size and invisible, so nothing shows during the delay
			// before the tweens begin.
			transform.localScale = Vector3.one / 2f;
			canvasGroup.alpha = 0f;
			canvasGroup.DOFade(1f, 0.4f)
				.SetDelay(animationDelay);
			transform.DOScale(Vector3.one, 0.4f)
				.SetEase(Ease.OutBack)
				.SetDelay(animationDelay);
		}
	}
}
