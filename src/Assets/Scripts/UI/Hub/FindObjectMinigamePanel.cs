/*
 * Configure builds one button per configured item from the template prefab. Hidden items start
 * transparent but can still be tapped. It counts the required items and shows the continue button
 * only once that count reaches zero. HandleItemFound reveals the tapped item, shows its trivia in
 * the speech panel and updates the count; continuing dispatches minigameFinishedSignal.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	/// <summary>
	/// The player taps the objects of the scene, some of them hidden; each found object reveals itself and its
	/// trivia is spoken. Once every required object is found the player can continue.
	/// </summary>
	public class FindObjectMinigamePanel : MonoBehaviour
	{
		public RectTransform itemsContainer;
		public Button itemButtonPrefab;
		public GameObject hintPanel;
		public CharacterSpeechPanel speechPanel;
		public Button continueButton;

		public Signal minigameFinishedSignal = new Signal();

		private int _requiredItemsLeft;

		public void Configure(FindObjectConfig config, string playerName, bool isShowingHint)
		{
			hintPanel.SetActive(isShowingHint);
			speechPanel.gameObject.SetActive(false);
			continueButton.AddClickListener(() => minigameFinishedSignal.Dispatch(), .1f);

			// The required items are counted before any button exists, because the continue
			// button's visibility depends on this number.
			_requiredItemsLeft = config.items.FindAll(item => item.isRequired).Count;
			// The template is activated only while it is cloned, so the copies start active, and
			// it is deactivated again afterwards so it never shows.
			itemButtonPrefab.gameObject.SetActive(true);
			foreach (FindObjectConfig.ItemConfig item in config.items)
			{
				Button itemButton = Instantiate(itemButtonPrefab, itemsContainer, false);
				itemButton.name = item.item;
				Image itemImage = itemButton.GetComponent<Image>();
				if (itemImage != null)
				{
					itemImage.sprite = Resources.Load<Sprite>($"Story/Items/{item.item}");
					// A hidden item is drawn fully transparent but stays clickable; finding it
					// fades it to white.
					itemImage.color = item.isVisible ? Color.white : Color.clear;
				}
				itemButton.AddClickListener(() => HandleItemFound(itemButton, itemImage, item, config.speaker, playerName));
			}
			itemButtonPrefab.gameObject.SetActive(false);
			// With no required items, the player can continue straight away.
			continueButton.gameObject.SetActive(_requiredItemsLeft == 0);
		}

		private void HandleItemFound(Button itemButton, Image itemImage, FindObjectConfig.ItemConfig item, string speaker, string playerName)
		{
			// Disabling the button makes each item count only once toward the remaining total.
			itemButton.interactable = false;
			hintPanel.SetActive(false);
			if (itemImage != null)
			{
				itemImage.DOColor(Color.white, 0.2f);
			}

			if (!string.IsNullOrEmpty(item.trivia))
			{
				speechPanel.gameObject.SetActive(true);
				speechPanel.Configure(speaker, playerName, false, CharacterSpeechPanel.TailPosition.Center, item.trivia);
			}

			// Only required items decrement the counter, and the continue button appears when it
			// reaches exactly zero.
			if (item.isRequired && --_requiredItemsLeft == 0)
			{
				continueButton.gameObject.SetActive(true);
			}
		}
	}
}
