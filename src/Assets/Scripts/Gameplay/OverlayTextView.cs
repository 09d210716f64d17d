/*
 * Shows a text, then after two seconds hides and destroys its own object.
 */
using PuzzleCore;
using TMPro;
using UnityEngine;

public class OverlayTextView : MonoBehaviour
{
	[SerializeField]
	private TextMeshPro label;

	public void Show(string text)
	{
		label.text = text;
		base.gameObject.SetActive(true);
		// Invoke finds the method by name, so renaming Hide breaks the timer.
		Invoke("Hide", 2f);
	}

	private void Hide()
	{
		base.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
