/*
 * Holds the button and label references for a hub chapter-start button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
	public class HubStartChapterButton : MonoBehaviour
	{
		public Button button;
		public TextMeshProUGUI chapterLabel;
	}
}
