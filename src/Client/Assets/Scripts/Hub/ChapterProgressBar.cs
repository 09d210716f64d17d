/*
 * Shows a progress fraction as the bar's fill amount and as a whole-number percentage label, so
 * 0.456 gives 45%.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
	public class ChapterProgressBar : MonoBehaviour
	{
		public Image progressBar;
		public TextMeshProUGUI progressLabel;
		
		public void Configure(float progress)
		{
			progressBar.fillAmount = progress;
			progressLabel.text = $"{Mathf.FloorToInt(progress * 100)}%";
		}
	}
}
