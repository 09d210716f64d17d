/*
 * Shows a story item. The sprite loads from Resources under Story/Items by item name and fades and
 * scales in over 0.2 seconds. The speech bubble appears only when trivia text exists, and a sound
 * plays when the chapter's item sounds have an entry whose key matches the item.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class ShowItemPanel : MonoBehaviour
	{
		public Image itemImage;
		public CharacterSpeechPanel speechPanel;

		public void Configure(ShowItemConfig config, List<SoundReferenceConfig> itemSounds, string playerName)
		{
			var sprite = Resources.Load<Sprite>($"Story/Items/{config.item}");
			itemImage.sprite = sprite;
			itemImage.DOFade(0f, 0.2f).From().SetEase(Ease.OutCubic);
			itemImage.transform.localScale = Vector3.one * 0.9f;
			itemImage.transform.DOScale(1f, 0.2f);

			var hasTrivia = !string.IsNullOrEmpty(config.trivia);
			speechPanel.gameObject.SetActive(hasTrivia);
			if (hasTrivia)
			{
				speechPanel.Configure(config.speaker, playerName, true, CharacterSpeechPanel.TailPosition.Center, config.trivia);
			}

			var itemSound = itemSounds.Find(s => s.soundKey == config.item);
			if (itemSound != null)
			{
				AudioService.PlaySound(itemSound.soundValue);
			}
		}
	}
}
