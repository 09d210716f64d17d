/*
 * The panel cycles through the avatar sprites with the previous and next buttons, wrapping at both
 * ends. Configure resets it to the first avatar and fades and scales it in. Confirming disables
 * the button and dispatches selectionFinishedSignal.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace alsanor.switchcraft.hub
{
	/// <summary>The player browses the avatars and confirms one.</summary>
	public class AvatarSelectionPanel : MonoBehaviour
	{
		public CanvasGroup canvasGroup;
		public Image avatarImage;
		public Sprite[] avatars;
		public Button previousButton;
		public Button nextButton;
		public Button confirmButton;

		public Signal selectionFinishedSignal = new Signal();

		private int _index;

		private void Awake()
		{
			previousButton.AddClickListener(() => ShowAvatar(_index - 1));
			nextButton.AddClickListener(() => ShowAvatar(_index + 1));
			confirmButton.AddClickListener(() =>
			{
				// The button is disabled so that only one confirmation is dispatched until
				// Configure enables it again.
				confirmButton.interactable = false;
				selectionFinishedSignal.Dispatch();
			}, .1f);
		}

		public void Configure()
		{
			confirmButton.interactable = true;
			ShowAvatar(0);

			canvasGroup.alpha = 0f;
			canvasGroup.DOFade(1f, 0.2f).SetEase(Ease.OutCubic);
			canvasGroup.transform.localScale = Vector3.one * 0.9f;
			canvasGroup.transform.DOScale(1f, 0.2f);
		}

		private void ShowAvatar(int index)
		{
			if (avatars.Length == 0)
			{
				return;
			}
			// Wraps in both directions: with 3 avatars, index -1 becomes 2 and index 3 becomes 0.
			_index = (index + avatars.Length) % avatars.Length;
			avatarImage.sprite = avatars[_index];
		}
	}
}
