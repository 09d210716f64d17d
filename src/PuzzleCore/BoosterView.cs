/*
 * Shows a booster's sprite and amount, and routes button presses to the parent booster list by
 * current state: available selects, exhausted buys, active deselects. Init must run before a
 * press, since OnActivate reads the booster field.
 */
using TMPro;
using UnityEngine;
using PuzzleCore;
using UnityEngine.UI;

public class BoosterView : View
{
	public Booster booster;

	public Image image;

	public TMP_Text label;

	public BoosterState state;

	public Button activateButton;

	private BoosterListView listView;

	private void Start()
	{
		if ((bool)activateButton)
		{
			activateButton.onClick.AddListener(OnActivate);
		}
		// The parent list is looked up once at start, so OnActivate needs a BoosterListView among
		// this object's parents.
		listView = GetComponentInParent<BoosterListView>();
	}

	public virtual void Init(Booster booster)
	{
		this.booster = booster;
		// Init activates the object, so a hidden view becomes visible when filled.
		base.gameObject.SetActive(true);
		if ((bool)image)
		{
			image.sprite = booster.GetSprite();
		}
		if ((bool)label)
		{
			label.text = booster.amount.ToString();
		}
	}

	protected virtual void OnActivate()
	{
		// Any state not listed here does nothing on press.
		switch (state)
		{
		case BoosterState.Available:
			listView.SelectBooster(booster);
			break;
		case BoosterState.Exhausted:
			listView.BuyBooster(booster);
			break;
		case BoosterState.Active:
			listView.DeselectBooster(booster);
			break;
		}
	}
}
