/*
 * Plays a 0.2 second fade-in and a scale-in when the panel wakes. Configure prefills the input
 * with a default name and focuses it. Every name saved by the input panel is re-sent unchanged
 * through playerNameChosenSignal.
 */
using alsanor.switchcraft.hub.Command;
using DG.Tweening;
using UnityEngine;
using Alsanor.Signals;

namespace alsanor.switchcraft.hub
{
	public class EnterPlayerNamePanel : MonoBehaviour
	{
		public CanvasGroup canvasGroup;
		public EnterPlayerNameInputPanel playerNameInputPanel;

		public Signal<string> playerNameChosenSignal = new Signal<string>();

		/// <summary>
		/// Text placed in the field by Configure, so the player can accept a name without typing.
		/// </summary>
		const string DEFAULT_NAME = "Maya";

		void Awake()
		{
			playerNameInputPanel.saveNameSignal.AddListener((playerName) =>
			{
				playerNameChosenSignal.Dispatch(playerName);
			});

			// appear effect
			this.canvasGroup.alpha = 0f;
			// The fade from alpha 0 and the scale from 0.9 run in parallel, and both finish after
			// 0.2 seconds.
			this.canvasGroup.DOFade (1f, 0.2f).SetEase (Ease.OutCubic);
			this.canvasGroup.transform.localScale = Vector3.one * 0.9f;
			this.canvasGroup.transform.DOScale(1f, 0.2f);
		}

		public void Configure()
		{
			this.playerNameInputPanel.inputField.text = DEFAULT_NAME;
			// Selecting and activating the field lets the player type or replace the default at
			// once.
			this.playerNameInputPanel.inputField.Select();
			this.playerNameInputPanel.inputField.ActivateInputField();
		}
	}
}
