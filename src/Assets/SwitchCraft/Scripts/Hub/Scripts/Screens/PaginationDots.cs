/*
 * Builds a row of page dots by cloning a hidden template, then lights exactly one dot. Dots are
 * only ever added, never removed. The next and previous buttons are not used in this class.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaginationDots : MonoBehaviour
{
	public PaginationDot dotPrefab;

	public UnityEngine.UI.Button nextButton;
	public UnityEngine.UI.Button prevButton;

	private List<PaginationDot> _dots = new List<PaginationDot>();

	private void Awake()
	{
		// The template stays hidden; clones are made visible and placed beside it under the same
		// parent.
		dotPrefab.gameObject.SetActive(false);
	}

    public void EnsureNumberOfDots(int numberOfDots)
    {
        // Only grows the row: a smaller count leaves the existing dots in place.
        while(_dots.Count < numberOfDots)
		{
			var dot = GameObject.Instantiate(dotPrefab);
			dot.transform.SetParent(dotPrefab.transform.parent, false);
			dot.gameObject.SetActive(true);
			dot.SetActive(false);
			_dots.Add(dot);
		}
    }

	public void SetActiveIndex(int index)
	{
        // Grows the row on demand, so SetActiveIndex(3) on an empty row creates four dots and
        // lights the fourth.
        EnsureNumberOfDots(index + 1);

		foreach(var dot in _dots)
		{
			dot.SetActive(false);
		}
		_dots[index].SetActive(true);
	}
}
