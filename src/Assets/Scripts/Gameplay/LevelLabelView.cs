/*
 * Write-only text property that passes a level label string to its TextMeshPro text field.
 */
using PuzzleCore;
using TMPro;
using UnityEngine;

public class LevelLabelView : View
{
	[SerializeField]
	private TextMeshProUGUI textLabel;

	public string text
	{
		set
		{
			textLabel.text = value;
		}
	}
}
