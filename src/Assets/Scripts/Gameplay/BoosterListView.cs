/*
 * Rebuilds the booster bar from the round's boosters, creating one view per booster from the
 * prefab whose state matches. Selecting, deselecting or a successful purchase changes the booster
 * data, then the whole bar is rebuilt. Awake hides the bar. Init injects events and round, builds
 * the views and shows the bar, so it must run before the other methods.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using PuzzleCore;

[RegisterAs(typeof(IBoosterListView))]
public class BoosterListView : MonoBehaviour, IBoosterListView
{
	[Inject]
	private Events events;

	[Inject]
	private Round round;

	public BoosterView[] boosterPrefabs;

	protected List<BoosterView> boosterViews = new List<BoosterView>();

	public GameObject BoostersContainer
	{
		get
		{
			return base.gameObject;
		}
	}

	private void Awake()
	{
		base.gameObject.SetActive(false);
	}

	public virtual void Init()
	{
		Injector.Inject(this);
		Refresh();
		base.gameObject.SetActive(true);
	}

	public void Refresh()
	{
		ClearBoosters();
		CreateBoosterViews(round.boosters);
	}

	protected virtual void CreateBoosterViews(IEnumerable<Booster> boosters)
	{
		boosterPrefabs.ForEach(delegate(BoosterView prefab)
		{
			prefab.gameObject.SetActive(false);
		});
		foreach (Booster booster in boosters)
		{
			BoosterState state;
			// The checks run in order: locked, then exhausted, then selected. A locked booster
			// with amount 0 shows as Locked, and a selected booster with amount 0 shows as
			// Exhausted.
			if (!booster.unlocked)
			{
				state = BoosterState.Locked;
			}
			else if (booster.amount == 0)
			{
				state = BoosterState.Exhausted;
			}
			else if (booster.selected)
			{
				state = BoosterState.Active;
			}
			else
			{
				state = BoosterState.Available;
			}
			// First throws when no prefab has the needed state, so each of the four states needs a
			// prefab.
			BoosterView boosterPrefab = boosterPrefabs.First((BoosterView prefab) => prefab.state == state);
			BoosterView boosterView = Obj.Create(boosterPrefab, BoostersContainer);
			boosterView.Init(booster);
			boosterViews.Add(boosterView);
		}
	}

	public void SelectBooster(Booster booster)
	{
		// Every round booster is cleared first, so at most one of them stays selected.
		foreach (Booster roundBooster in round.boosters)
		{
			roundBooster.selected = false;
		}
		booster.selected = true;
		Refresh();
	}

	public void BuyBooster(Booster booster)
	{
		// The bar is rebuilt only when the purchase reports success.
		if (events.BuyBooster(booster))
		{
			Refresh();
		}
	}

	public void DeselectBooster(Booster booster)
	{
		booster.selected = false;
		Refresh();
	}

	private void ClearBoosters()
	{
		foreach (BoosterView boosterView in boosterViews)
		{
			Object.Destroy(boosterView.gameObject);
		}
		boosterViews.Clear();
	}

	public Vector3 GetPositionOfBoosterView(Objective objective)
	{
		// Every objective gets the origin.
		return Vector3.zero;
	}
}
