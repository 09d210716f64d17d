/*
 * Shows an unlocked decoration, with its sprite and display name looked up by id in the
 * decorations config. The canvas group fades from zero alpha to full and scales from 0.9 to 1 over
 * 0.2 seconds.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class UnlockDecorationPanel : MonoBehaviour
	{
		public Image decorationImage;
		public TextMeshProUGUI decorationNameLabel;
		public CanvasGroup canvasGroup;
		public DecorationsConfig decorationsConfig;

		public void Configure(string decorationId)
		{
			var entry = decorationsConfig.GetDescription(decorationId);
			decorationImage.sprite = entry.menuSprite;
			decorationNameLabel.text = entry.displayName;

			canvasGroup.alpha = 0f;
			canvasGroup.DOFade(1f, 0.2f).SetEase(Ease.OutCubic);
			canvasGroup.transform.localScale = Vector3.one * 0.9f;
			canvasGroup.transform.DOScale(1f, 0.2f);
		}
	}
}
